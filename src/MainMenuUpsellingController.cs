/*
 * Drives the main-menu purchase prompts. Button handlers swap between two upsell panels, and
 * purchase hands an item to StoreController together with SuccessCallback and FailCallback. Both
 * callbacks first close the upsell panels, refresh the premium UI on MainMenuViewController and
 * close LoginMethodViewController. Only then do they show the success or error panel that
 * LoginMethodViewController owns.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUpsellingController : MonoBehaviour
{
	public GameObject upselling;
	public GameObject subscriptionUpselling;
	public GameObject premiumPanel;
	public GameObject subscriptionPanel;

	public void ShowUpselling(){
		Debug.Log("Showing Upselling");
		AudioManager.instance.PlaySfx("snd_button");
		this.upselling.SetActive(true);
		this.subscriptionPanel.SetActive(false);
	}

	public void ShowSubscriptionUpselling(){
		Debug.Log("Showing Subscription Upselling");
		AudioManager.instance.PlaySfx("snd_button");
		this.upselling.SetActive(false);
		this.subscriptionUpselling.SetActive(true); 
	}

	public void purchase(string item){
		AudioManager.instance.PlaySfx("snd_button");
		StoreController.Instance.Show(item, SuccessCallback, FailCallback);
	}

	private void CloseUpsellings(){
		Debug.Log("Closing Upsellings");
		this.upselling.SetActive(false);
		this.subscriptionUpselling.SetActive(false);
	}
	 
	/// <summary>
	/// darkBG is hidden first and switched back on only for a first purchase, so repeat buyers
	/// return to the bare menu while first-time buyers see the success panel over a dimmed
	/// background.
	/// </summary>
	public void SuccessCallback(bool firstTimeBuying){
		CloseUpsellings(); 
		AudioManager.instance.PlaySfx("snd_Purchase");
		MainMenuViewController mainMenu = MainMenuViewController.Instance;
		mainMenu.RefreshPremiumUI();
		mainMenu.darkBG.SetActive(false);
		LoginMethodViewController loginMethodController = LoginMethodViewController.Instance;
		loginMethodController.Close();
		if(firstTimeBuying){
			mainMenu.darkBG.SetActive(true);
			loginMethodController.successPanel.SetActive(true);
		}
	}

	public void FailCallback(Unibill.PurchaseFailedEvent failEvent){
		CloseUpsellings();
		AudioManager.instance.PlaySfx("error");
		MainMenuViewController.Instance.RefreshPremiumUI();
		LoginMethodViewController loginMethodController = LoginMethodViewController.Instance;
		loginMethodController.Close();
		loginMethodController.errorPanel.SetActive(true);
		loginMethodController.errorPanelTitle.text = Localization.Instance.Localize("PurchaseErrorTitle");
		// An already-owned item gets its own message; every other failure reason shares the
		// generic purchase error text.
		if(failEvent.Reason == Unibill.PurchaseFailureReason.ITEM_ALREADY_OWNED){
			loginMethodController.errorText.text = Localization.Instance.Localize("PurchaseErrorAlreadyOwned");
		} else {
			loginMethodController.errorText.text = Localization.Instance.Localize("PurchaseError");
		}
	}

}
