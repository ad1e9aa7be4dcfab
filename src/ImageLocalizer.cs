/*
 * Only holds inspector data for a localized image: a key and sprite names for button states. Start
 * is empty.
 */
using UnityEngine;

public class ImageLocalizer : MonoBehaviour
{

	public string key;
	public bool overrideButtonState;
	public string highlightedSprite;
	public string pressedSprite;
	public string disabledSprite;

	// Use this for initialization
	void Start ()
	{

	}
}
