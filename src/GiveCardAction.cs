using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives the origin the card just picked from the deck. The deck order and the index after the
/// pick go with it ("DeckIndex", "CardNationIds"), so every client's deck stays the same even
/// when the pick reshuffled it; the card is "CardNationId".
/// </summary>
public class GiveCardAction : PlayerAction
{
	private Card card;
	private int deckIndex;
	private List<Card> deck;

	public void Init(int actionId, Player actionOrigin, Card card, int deckIndex, List<Card> deck) {
		InitAction(actionId, actionOrigin, PlayerActionType.GIVE_CARD_ACTION);
		this.card = card;
		this.deckIndex = deckIndex;
		// Copied, since the game's deck can be reshuffled before this action runs.
		this.deck = new List<Card>(deck);
	}

	protected override void Execute() {
		Game game = actionOrigin.game;
		game.cardsList = new List<Card>(deck);
		game.currentCardIndex = deckIndex;
		card.HeldByPlayer = true;
		card.AlreadyUsed = false;
		actionOrigin.Cards.Add(card);
		actionOrigin.hasReceivedCardThisTurn = true;
		Debug.Log("Card of nation " + card.Nation.nationId + " given to " + actionOrigin.playerName);
		fullyExecuted = true;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ht["CardNationId"] = card.Nation.nationId;
		ht["DeckIndex"] = deckIndex;
		ArrayList cardNationIds = new ArrayList();
		foreach (Card deckCard in deck) {
			cardNationIds.Add(deckCard.Nation.nationId);
		}
		ht["CardNationIds"] = cardNationIds;
		return ht;
	}
}
