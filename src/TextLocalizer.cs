/*
 * On Start, puts the localized text for the key into the Text component on the same object. The
 * key "BuyNow" also gets the store's localized price for the premium item appended after a space.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalizer : MonoBehaviour
{
	
	public string localize;

	// Use this for initialization
	void Start ()
	{
		if (localize == "BuyNow") {
			this.gameObject.GetComponent<Text> ().text = Localization.Instance.Localize (localize) + " " + StoreController.Instance.getLocalizedPriceString (StoreController.PREMIUM_ID);
		} else {
			this.gameObject.GetComponent<Text> ().text = Localization.Instance.Localize (localize);
		}

	}
}
