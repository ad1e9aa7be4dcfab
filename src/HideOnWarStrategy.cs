/*
 * Start takes no action, so the GameObject stays active as placed.
 */
using UnityEngine;

public class HideOnWarStrategy : MonoBehaviour
{
    void Start()
    {
    }
}
