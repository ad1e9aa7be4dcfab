using System.Collections;
using UnityEngine;

/// <summary>
/// The bonus of a held card whose nation the origin owns: troops on that nation, once per card
/// while it is held. Sent as "CardNationId".
/// </summary>
public class SingleNationReinforcement : PlayerAction
{
	// The same 3 the card panel promises (SingleCardViewController, "TroopsWillBeAddedToNation").
	public const int TROOPS_PER_CARD = 3;

	private Card card;

	public void Init(int actionId, Player actionOrigin, Card card) {
		InitAction(actionId, actionOrigin, PlayerActionType.SINGLE_NATION_REINFORCEMENT_ACTION);
		this.card = card;
	}

	protected override void Execute() {
		if (!card.AlreadyUsed && card.Nation.Owner == actionOrigin) {
			card.Nation.Troops += TROOPS_PER_CARD;
			card.AlreadyUsed = true;
			UpdateTroopLabel(card.Nation);
		}
		fullyExecuted = true;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ht["CardNationId"] = card.Nation.nationId;
		return ht;
	}
}
