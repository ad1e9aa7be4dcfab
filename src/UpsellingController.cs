/*
 * Drives the premium upsell panels and the purchase flow through the store controller. Start fills
 * every price label with the localized premium price in parentheses. purchase opens the store for
 * an item. The success and failure callbacks both close the upsell panels and show an alert with a
 * localized title and message. Success also unlocks the unrestricted offline options, and failure
 * shows an already-owned message when that is the reason.
 */
using UnityEngine;
using UnityEngine.UI;
using Unibill;


public class UpsellingController : MonoBehaviour
{

	public GameObject upselling;
	public GameObject subscriptionUpselling;
	public GameObject premiumPanel;
	public GameObject subscriptionPanel;

	public GameObject alertPopup;
	public Text alertTitle;
	public Text alertContent;
    public Text[] Prices;

    void Start(){
        for (int i = 0; i < Prices.Length; i++) {
            // Every label gets the premium product's price, whichever offer it sits on.
            Prices[i].text = "(" + StoreController.Instance.getLocalizedPriceString(StoreController.PREMIUM_ID) + ")";
        }
    }

	public void ShowUpselling()
	{
		upselling.SetActive(true);
		AudioManager.instance.PlaySfx("snd_button");
		// Opening the main upsell also hides the subscription panel.
		subscriptionPanel.SetActive(false);
	}
	
	public void ShowSubscriptionUpselling()
	{
		AudioManager.instance.PlaySfx("snd_button");
		upselling.SetActive(false);
		subscriptionUpselling.SetActive(true);
	}


	/// <summary>
	/// Called from both purchase callbacks; it hides both upsell panels but leaves the alert alone.
	/// </summary>
	void CloseUpsellings()
	{
		AudioManager.instance.PlaySfx("snd_back");

		Debug.Log("Closing Upsellings");
		upselling.SetActive(false);
		subscriptionUpselling.SetActive(false);
	}


	public void purchase(string item)
	{
        AudioManager.instance.PlaySfx("snd_button");
        StoreController.Instance.Show(item, SuccessCallback, FailCallback);
	}
	
	public void SuccessCallback(bool firstTimeBuying)
	{
        CloseUpsellings();
		
		AudioManager.instance.PlaySfx("snd_Purchase");
		
		OfflineGameOptionsViewController.Instance.SetUpUnrestricted();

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
        if (failEvent.Reason == PurchaseFailureReason.ITEM_ALREADY_OWNED)
        {
            alertContent.text = Localization.Instance.Localize("PurchaseErrorAlreadyOwned");
        }else {
            alertContent.text = Localization.Instance.Localize("PurchaseError");
        }
    }
}
