/*
 * Starts the Unibill billing system once and reports whether it is ready. The first instance
 * survives scene loads, and later copies destroy their GameObject. Start subscribes to the ready
 * event before the first Update calls Initialise, so the callback is already attached when
 * initialization begins. A successful result sets the ready flag and asks the main menu, if one
 * exists, to refresh its premium UI.
 */
using UnityEngine;

public class UnibillInitializer : MonoBehaviour
{

	private static UnibillInitializer instance;
	private bool initialized;
	private bool ready;

	public static bool IsReady ()
	{
		// Returns false before any instance has woken up, and also after a failed initialization.
		if (instance != null && instance.ready) {
			return true;
		}
		return false;
	}

	void Awake ()
	{
		if (instance == null) {
			instance = this;
			GameObject.DontDestroyOnLoad (this);
		} else {
			if (instance != this) {
				GameObject.Destroy (this.gameObject);
			}
		}
	}

	void Start ()
	{
		Unibiller.onBillerReady += this.onBillerReady;
	}

	void Update ()
	{
		if (!initialized) {
			Debug.Log ("BILLY INITIALIZING BILLER");
			// The initialized flag makes this run once, on the first frame after Start has
			// attached onBillerReady.
			Unibiller.Initialise (null);
			initialized = true;
		}
	}

	void onBillerReady (UnibillState state)
	{
		// SUCCESS_WITH_ERRORS also counts as ready. Any other state leaves ready false, and
		// nothing here retries.
		if (state == UnibillState.SUCCESS || state == UnibillState.SUCCESS_WITH_ERRORS) {
			Debug.Log ("BILLY READY state=" + state);
			ready = true;
			if (MainMenuViewController.Instance != null) {
				MainMenuViewController.Instance.RefreshPremiumUI ();
			}

		} else {
			Debug.Log ("BILLY NOT READY");
		}
	}
}
