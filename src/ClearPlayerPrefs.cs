/*
 * Deletes every saved PlayerPrefs key once its object first starts.
 */
using UnityEngine;

public class ClearPlayerPrefs : MonoBehaviour
{
    void Start()
    {
        PlayerPrefs.DeleteAll();
    }
}
