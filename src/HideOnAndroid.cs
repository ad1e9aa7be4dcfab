/*
 * Deactivates its own GameObject as soon as Start runs, with no condition.
 */
using UnityEngine;

public class HideOnAndroid : MonoBehaviour
{
    void Start()
    {
        this.gameObject.SetActive(false);
    }
}
