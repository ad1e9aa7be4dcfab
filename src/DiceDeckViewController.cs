/*
 * Shows the dice roll for one attack: each side's owner, nation name, troop count and player
 * colour, plus one die image per rolled value. ShowDice spawns the dice fully transparent,
 * ShowOutcomeGlow then makes the winning dice opaque, and Hide destroys them and deactivates the
 * panel. Hide must run before the next ShowDice, because the dice lists are only emptied there.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DiceDeckViewController : MonoBehaviour
{

	public Text attackPlayer, attackNation;
	public Image[] attTintImages;
	public GameObject attackingDiceContainer;
    public Text attackNationTroops;

	public Text defPlayer, defNation;
	public Image[] defTintImages;
	public GameObject defendingDiceContainer;
    public Text defNationTroops;

	public GameObject dice1, dice2, dice3, dice4, dice5, dice6;

	/// <summary>
	/// Holds the spawned dice for each side in the same order as the action's dice lists, so index
	/// i matches die i.
	/// </summary>
	private List<GameObject> attDiceObjects = new List<GameObject>();
	private List<GameObject> defDiceObjects = new List<GameObject>();

	public static DiceDeckViewController Instance {
		get {
			return FindObjectOfType (typeof(DiceDeckViewController)) as DiceDeckViewController;
		}
	}

	public void ShowDice (AttackAction action)
	{
		this.gameObject.SetActive (true);

		attackPlayer.text = action.AttackingNation.Owner.playerName;
		attackNation.text = Localization.Instance.Localize(action.AttackingNation.localizationKey);
		foreach (Image attTintImage in attTintImages) {
			attTintImage.color = ColorManager.getColor (action.AttackingNation.Owner.colorId);
		}
		defPlayer.text = action.DefendingNation.Owner.playerName;
        defNation.text = Localization.Instance.Localize(action.DefendingNation.localizationKey);

        attackNationTroops.text = action.AttackingNation.troops.ToString();
		defNationTroops.text = action.DefendingNation.troops.ToString();

        foreach (Image defTintImage in defTintImages) {
			defTintImage.color = ColorManager.getColor (action.DefendingNation.Owner.colorId);
		}

		/* ATTACK*/
		{
			foreach (int dice in action.AttackingDice)
			{
                GameObject go = Instantiate (getGO (dice));
                go.transform.SetParent (attackingDiceContainer.transform);
				go.transform.localScale = new Vector3 (1, 1, 1);
				// Each die starts invisible; ShowOutcomeGlow reveals only the dice that win their
				// comparison.
				go.GetComponent<Image> ().color = new Color(0, 0, 0, 0);
                attDiceObjects.Add(go);
			}
			///DEF
			foreach (int dice in action.DefendingDice)
			{
				GameObject go = Instantiate (getGO(dice));
				go.transform.SetParent (defendingDiceContainer.transform);
				go.transform.localScale = new Vector3 (1, 1, 1);
				go.GetComponent<Image> ().color = new Color(0, 0, 0, 0);
                defDiceObjects.Add(go);
			}

			AudioManager.instance.PlaySfx( "dice_sound" );
		}
	}

	/// <summary>
	/// Compares dice pairwise by index, only as far as the shorter list. The attacker's die lights
	/// when it is strictly higher, and the defender's lights when it is equal or higher, so ties go
	/// to the defender: attack 5 against defence 5 lights the defending die.
	/// </summary>
	public void ShowOutcomeGlow (AttackAction action)
	{
		for (int i = 0; i < attDiceObjects.Count; i++)
		{
			if (i < action.DefendingDice.Count && action.AttackingDice[i] > action.DefendingDice[i])
			{
				attDiceObjects[i].GetComponent<Image>().color = new Color( 1, 1, 1, 1 );
			}
		}
		for (int i = 0; i < defDiceObjects.Count; i++)
		{
			if (i < action.AttackingDice.Count && action.AttackingDice[i] <= action.DefendingDice[i])
			{
				defDiceObjects[i].GetComponent<Image>().color = new Color( 1, 1, 1, 1 );
			}
		}
	}

	/// <summary>
	/// Maps a face value from 1 to 6 to its prefab; any other value gives null.
	/// </summary>
	private GameObject getGO (int i)
	{
		switch (i) {
		case 1:
			return dice1;

		case 2:
			return dice2;

		case 3:
			return dice3;

		case 4:
			return dice4;

		case 5:
			return dice5;

		case 6:
			return dice6;

		default:
			return null;
		}
	}

	/// <summary>
	/// Empties both lists so that the next ShowDice starts with no leftover dice.
	/// </summary>
	public void Hide ()
	{
		foreach (var obj in attDiceObjects)
		{
			Destroy(obj);
		}

		attDiceObjects.Clear();

		foreach (var obj in defDiceObjects)
		{
			Destroy(obj);
		}

		defDiceObjects.Clear();

        this.gameObject.SetActive (false);
	}
}
