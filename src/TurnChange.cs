/*
 * Shows the name of the player whose turn starts, tinted with that player's colour, for two
 * seconds. Init starts the show coroutine and CloseEarly cuts it short. The stored coroutine
 * handle lets either method stop a running display.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TurnChange : MonoBehaviour {
	public Text playerName;
	public Image InnerCircle;
	public GameObject panel;

	private Coroutine showAndCloseCoroutine;

	/// <summary>
	/// If a display is still running, it is stopped first, so a new turn restarts the two-second
	/// timer instead of letting the old coroutine hide the new panel.
	/// </summary>
	public void Init(Player player){
		AudioManager.instance.PlaySfx ("snd_jugar");
		if (showAndCloseCoroutine != null) {
			Debug.Log ("ERROR!!!!");
			StopCoroutine (showAndCloseCoroutine);
		}
		showAndCloseCoroutine = StartCoroutine(ShowAndClose (player));
	}

	private IEnumerator ShowAndClose(Player player){
		panel.SetActive (true);
		playerName.text = player.playerName;
		playerName.color = ColorManager.getColor (player.colorId);
		InnerCircle.color = ColorManager.getColor(player.colorId);
		yield return new WaitForSeconds (2);
		panel.SetActive (false);
		// The handle is cleared so the next Init and CloseEarly see that nothing is running.
		showAndCloseCoroutine = null;
	}

	public void CloseEarly(){
		panel.SetActive (false);
		if (showAndCloseCoroutine != null) {
			StopCoroutine(showAndCloseCoroutine);
			showAndCloseCoroutine = null;
		}
	}
}
