/*
 * PlayerCell is an empty component with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class PlayerCell : MonoBehaviour
{
}
