/*
 * Its Start body is empty, leaving the attached object unchanged.
 */
using UnityEngine;

public class HideOnWebgl : MonoBehaviour
{
    void Start()
    {
    }
}
