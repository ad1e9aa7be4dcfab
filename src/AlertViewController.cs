using UnityEngine;
using UnityEngine.UI;

public class AlertViewController : MonoBehaviour {

	public GameObject alertObject;
	public Text label;
	public Image icon;
	public Image victory;
	public Sprite playerLost;
	public Sprite defaultSprite;
	public Button optionalButton;

	public delegate void AlertClosed();
	AlertClosed alertClosed;

	public GameObject darkBG;
	public GameObject updatePopUp;
	public Text updatePopUpText;
	public GameObject closeButton;

	public static AlertViewController Instance {
		get {
			return FindObjectOfType (typeof(AlertViewController)) as AlertViewController;
		}
	}

	public void Show(string message, AlertClosed alertClosed = null, int sprite = 0){
		if(optionalButton)
			optionalButton.gameObject.SetActive(false);

		ShowDialog (message, alertClosed, sprite);
	}

    public void ShowUpdateAlert(string message, AlertClosed alertClosed, bool showClose)
    {
        updatePopUp.SetActive(true);
        updatePopUpText.text = message;
        closeButton.SetActive(showClose);
        this.alertClosed = alertClosed;
    }

	private void ShowDialog(string message, AlertClosed alertClosed, int sprite){
		if (darkBG) {
			darkBG.SetActive (true);
		}
		alertObject.SetActive (true);
		label.text = message;
		icon.gameObject.SetActive(true);
		if (victory)
			victory.gameObject.SetActive(false);

		switch (sprite) {
		case 1:
			icon.gameObject.SetActive(false);
			victory.gameObject.SetActive(true);
			break;

		case 2:
			icon.sprite = playerLost;
			break;

		default:
			icon.sprite = defaultSprite;
			break;
		}

		this.alertClosed = alertClosed;
	}

	public void Close(){
		alertObject.SetActive(false);

		if (alertClosed != null)
			alertClosed ();
	}

	public void Hide(){
		alertObject.SetActive(false);
	}

	public void SetMessage(string message){
		label.text = message;
	}

	public void OptionalButtonAction(){
		AudioManager.instance.PlaySfx( "snd_button" );
		Close();
		#if UNITY_ANDROID
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.bradavio.tegmovil");
		#endif
		
		#if UNITY_IOS
		Application.OpenURL("https://itunes.apple.com/cl/app/id1117421505?mt=8");
		#endif
	}
}
