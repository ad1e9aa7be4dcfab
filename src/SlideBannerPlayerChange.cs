/*
 * Banner that shows a player's name, with the name and circle tinted by the player's colour id.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideBannerPlayerChange : MonoBehaviour {
	public Image circle;
	public Text name;

	public void Init(Player p)
	{
		name.text = p.playerName;
		name.color = ColorManager.getColor (p.colorId);
		circle.color = ColorManager.getColor (p.colorId);
	}

	/// <summary>
	/// Removes the whole banner GameObject, not just this component.
	/// </summary>
	public void Destroy()
	{
		Destroy (gameObject);
	}
}
