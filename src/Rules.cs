/*
 * Controls the rules screen, swapping between the main index and one scrollable detail panel. The
 * current field holds the open panel and is null while the index shows. Back and Accept both rely
 * on it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rules : MonoBehaviour {
	public GameObject current;
	public GameObject main;
	public InGameMenuViewController igmvc;
	public ScrollRect scroll;

	public GameObject Scrollbar;
	public GameObject acceptButton;
	public GameObject backButton;
	public GameObject acceptScrollButton;

	/// <summary>
	/// Hides the previous panel, makes the new one the ScrollRect content, resets its y position to
	/// 0 so it opens at the start, and swaps the accept button for the back and scroll-accept
	/// buttons.
	/// </summary>
	public void changePanel(GameObject panel){
		if (current != null)
			current.SetActive (false);
		Scrollbar.SetActive (true);
		current = panel;
		scroll.content = current.transform as RectTransform;
		current.transform.position = new Vector2 (current.transform.position.x, 0);
		main.SetActive (false);
		current.SetActive (true);
		acceptButton.SetActive (false);
		backButton.SetActive (true);
		acceptScrollButton.SetActive (true);
	}

	/// <summary>
	/// With no panel open, Back leaves to the in-game menu; otherwise it returns to the index and
	/// restores the buttons.
	/// </summary>
	public void Back(){
		if (current == null) {
			igmvc.BackToMenu();
		} else {
			Scrollbar.SetActive (false);
			main.SetActive (true);
			current.SetActive (false);
			current = null;
			acceptButton.SetActive (true);
			backButton.SetActive (false);
			acceptScrollButton.SetActive (false);
		}
	}

	/// <summary>
	/// Resets the screen to the index whether or not a panel is open, then returns to the menu.
	/// </summary>
	public void Accept()
	{
		Scrollbar.SetActive (false);
		main.SetActive (true);
		if (current != null)
			current.SetActive (false);
		current = null;
		acceptButton.SetActive (true);
		backButton.SetActive (false);
		acceptScrollButton.SetActive (false);
		igmvc.BackToMenu();
	}
}
