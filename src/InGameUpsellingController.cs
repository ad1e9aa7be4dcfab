/*
 * Offers the premium purchase during play and reports the outcome. Start shows the store's
 * localized price. purchase hands the item to StoreController together with the two callbacks
 * below. Each callback closes the offer and fills the shared title and message fields.
 */
using UnityEngine;
using Unibill;
using JetBrains.Annotations;
using UnityEngine.UI;

public class InGameUpsellingController : MonoBehaviour
{
	public GameObject upselling;
    public GameObject FailSuccessPopUP;
    public Text Title;
    public Text Message;
    public Text Price;
	
	private static InGameUpsellingController _Instance;
	public static InGameUpsellingController Instance 
	{
		get 
		{
			// The result is cached and searched for again only while the cache compares equal to
			// null. Unity's null comparison also covers a destroyed component.
			if (_Instance == null) 
			{
				_Instance = FindObjectOfType(typeof(InGameUpsellingController)) as InGameUpsellingController;
			}

			return _Instance;
        }
	}

    private void Start()
    {
        // Wraps the localized price in parentheses; for example, a store string of 1.99 shows as
        // (1.99).
        Price.text = "(" + StoreController.Instance.getLocalizedPriceString(StoreController.PREMIUM_ID) + ")";
    }

    public void ShowUpselling()
	{
		upselling.SetActive(true);		
	}

	public void ShowSubscriptionUpselling()
	{
		Debug.Log ("Showing Subscription Upselling");
		upselling.SetActive(false);
	}
	
	public void purchase(string item)
	{
		Debug.Log ("Buy - Call Store Controller");
		StoreController.Instance.Show(item, SuccessCallback, FailCallback);
	}

	private void CloseUpsellings()
    {
		upselling.SetActive(false);
	}
	
	/// <summary>
	/// The firstTimeBuying argument is not read. The flag stored under Premium.STORE_PREMIUM_FLAG
	/// is set to 1 on every success.
	/// </summary>
	public void SuccessCallback(bool firstTimeBuying)
    {
        CloseUpsellings();

        FailSuccessPopUP.SetActive(true);
        Title.text = Localization.Instance.Localize("PurchaseSuccessTitle");
        Message.text = Localization.Instance.Localize("PurchaseSuccess");
		
		PlayerPrefs.SetInt(Premium.STORE_PREMIUM_FLAG, 1);
    }
	
    public void FailCallback(PurchaseFailedEvent failEvent)
    {
        CloseUpsellings();
		
        Title.text = Localization.Instance.Localize("PurchaseErrorTitle");
        // Only ITEM_ALREADY_OWNED gets its own message; every other failure reason shares the
        // generic error text.
        if (failEvent.Reason == PurchaseFailureReason.ITEM_ALREADY_OWNED)
        {
            Message.text = Localization.Instance.Localize("PurchaseErrorAlreadyOwned");
        }
        else
        {
            Message.text = Localization.Instance.Localize("PurchaseError");
        }
    }
}
