using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exchanges three cards for troops: the amount (worked out by the caller from exchangesMade, e.g.
/// CardsViewController's first/second/third exchange values) goes to the reinforcements, the cards
/// go back to the deck and the exchange is counted. Sent as "Troops" and "CardNationIds".
/// </summary>
public class ReinforceAndDeleteCards : PlayerAction
{
	private int troopAmount;
	private List<Card> cards;

	public void Init(int actionId, Player actionOrigin, int troopAmount, List<Card> cards) {
		InitAction(actionId, actionOrigin, PlayerActionType.REINFORCE_AND_DELETE_CARDS_ACTION);
		this.troopAmount = troopAmount;
		this.cards = new List<Card>(cards);
	}

	protected override void Execute() {
		actionOrigin.Reinforcements += troopAmount;
		foreach (Card card in cards) {
			actionOrigin.Cards.Remove(card);
			card.HeldByPlayer = false;
			card.AlreadyUsed = false;
		}
		actionOrigin.exchangesMade++;
		// Offline the count is kept in PlayerPrefs, where Player.Start reads it back.
		if (!Data.Instance.online) {
			PlayerPrefs.SetInt("Player" + actionOrigin.playerId + "ExchangesMadeOffline", actionOrigin.exchangesMade);
		}
		Debug.Log(actionOrigin.playerName + " exchanged " + cards.Count + " cards for " + troopAmount + " troops");
		// The local player's placing panel shows the new reinforcements at once.
		GameViewController gvc = GameViewController.Instance;
		if (gvc.IsPlayerLocal(actionOrigin) && gvc.playerTool != null && gvc.playerTool.enabled) {
			gvc.playerTool.UpdateUserInterface();
		}
		fullyExecuted = true;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ArrayList cardNationIds = new ArrayList();
		foreach (Card card in cards) {
			cardNationIds.Add(card.Nation.nationId);
		}
		ht["CardNationIds"] = cardNationIds;
		ht["Troops"] = troopAmount;
		return ht;
	}
}
