/*
 * Shows the premium upsell panels and fills every price label with the localized premium price. It
 * starts a purchase through StoreController, and on success or failure closes all upsell panels
 * and shows an alert with localized text.
 */
using UnityEngine;
using UnityEngine.UI;
using Unibill;
using DorvaVia;

public class OnlineUpsellingController : MonoBehaviour
{

	public GameObject upselling;
	public GameObject QuickMatchPopUp;
	public GameObject subscriptionUpselling;
	public GameObject premiumPanel;
	public GameObject subscriptionPanel;
	public GameObject alertPopup;
	public Text alertTitle;
	public Text alertContent;
    public Text[] PriceFields;

	// Use this for initialization
	void Start()
	{
        // Every label gets the same premium price wrapped in parentheses.
        for (int i = 0; i < PriceFields.Length; i++)
            PriceFields[i].text = "(" + StoreController.Instance.getLocalizedPriceString(StoreController.PREMIUM_ID) + ")";
	}

	public void ShowUpselling()
	{
		upselling.SetActive(true);
		subscriptionPanel.SetActive(false);
	}

	public void ShowSubscriptionUpselling()
	{
		AudioManager.instance.PlaySfx("snd_button");
		upselling.SetActive(false);
		subscriptionUpselling.SetActive(true);
	}

	void CloseUpsellings()
	{
		AudioManager.instance.PlaySfx("snd_back");
		Debug.Log("Closing Upsellings");

		upselling.SetActive(false);
		subscriptionUpselling.SetActive(false);
		QuickMatchPopUp.SetActive(false);
	}

	public void purchase(string item)
	{
		AudioManager.instance.PlaySfx("snd_button");
		// Either SuccessCallback or FailCallback is handed to the store for the outcome.
		StoreController.Instance.Show(item, SuccessCallback, FailCallback);
	}

	public void SuccessCallback(bool firstTimeBuying)
	{
		CloseUpsellings();
		AudioManager.instance.PlaySfx("snd_Purchase");
		alertPopup.SetActive(true);
		alertTitle.text = Localization.Instance.Localize("PurchaseSuccessTitle");
		alertContent.text = Localization.Instance.Localize("PurchaseSuccess");
	}

	public void FailCallback(PurchaseFailedEvent failEvent)
	{
		CloseUpsellings();
		AudioManager.instance.PlaySfx("error");
		alertPopup.SetActive(true);
		alertTitle.text = Localization.Instance.Localize("PurchaseErrorTitle");

		// An already-owned item gets its own message; every other failure reason shares a generic
		// one.
		if (failEvent.Reason == PurchaseFailureReason.ITEM_ALREADY_OWNED)
		{
			alertContent.text = Localization.Instance.Localize("PurchaseErrorAlreadyOwned");
		}
		else
		{
			alertContent.text = Localization.Instance.Localize("PurchaseError");
		}
	}
}
