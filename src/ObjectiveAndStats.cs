/*
 * Fills a player's end-of-game panel with four conquest and troop counts, an icon chosen from the
 * objective's card type, and the objective's description.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveAndStats : MonoBehaviour
{
    public Text NationsWon;
    public Text NationsLost;
    public Text TroopsKilled;
    public Text TroopsLost;

    public Image icon;
    public Text Objective;
    public Sprite baloon;
    public Sprite cannon;
    public Sprite ship;

	public void Init(Player p){
		this.NationsWon.text = p.NumberOfConqueredNationsInGame + "";
		this.NationsLost.text = p.NumberOfNationsLostInGame + "";
		this.TroopsKilled.text = p.NumberOfTroopsKilledInGame + "";
		this.TroopsLost.text = p.NumberOfTroopsLostInGame + "";

		// Card types other than these three leave the icon's current sprite in place.
		switch(ObjectiveManager.getType(p.objectiveId)){
		    case CardType.BALOON:
				this.icon.sprite = this.baloon;
				break;
			case CardType.CANNON:
				this.icon.sprite = this.cannon;
				break;
			case CardType.SHIP:
				this.icon.sprite = this.ship;
				break;
		}

		this.Objective.text = ObjectiveManager.getDescription(p.objectiveId);
	}
}
