/*
 * Start does nothing here, so the object keeps its active state.
 */
using UnityEngine;

public class HideOnWebPlayer : MonoBehaviour
{
    void Start()
    {
    }
}
