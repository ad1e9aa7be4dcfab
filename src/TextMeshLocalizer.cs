/*
 * Puts the localized string into the object's TextMesh on Start. Because of ExecuteInEditMode this
 * also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextMeshLocalizer : MonoBehaviour
{

	public string localize;

	// Use this for initialization
	void Start ()
	{
		this.gameObject.GetComponent<TextMesh> ().text = Localization.Instance.Localize (localize);

	}
}
