/*
 * Hides country names on a click of this collider that is not over UI.
 */
using UnityEngine;

public class CountryNameLayerTouch : MonoBehaviour
{

	void OnMouseDown()
	{
		if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject (-1)) {
			GameViewController.Instance.HideCountryNames ();
		}
	}
}
