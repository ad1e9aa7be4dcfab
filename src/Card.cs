using System.Collections;
using UnityEngine;

/// <summary>
/// One card of the deck: a nation and its card type. A card is held by at most one player
/// (HeldByPlayer), and its single-nation bonus can be used once while held (AlreadyUsed).
/// </summary>
public class Card
{
	public Game game;

	private Nation nation;
	private CardType cardType;
	private bool heldByPlayer = false;
	private bool alreadyUsed = false;

	public Nation Nation {
		get { return nation; }
		set { nation = value; }
	}

	public CardType CardType {
		get { return cardType; }
		set { cardType = value; }
	}

	public bool HeldByPlayer {
		get { return heldByPlayer; }
		set { heldByPlayer = value; }
	}

	public bool AlreadyUsed {
		get { return alreadyUsed; }
		set { alreadyUsed = value; }
	}

	/// <summary>
	/// Reads a card saved by SaveState; `game` must be set first, since the nation is found on its
	/// map by id.
	/// </summary>
	public void UpdateState(Hashtable cardHt) {
		nation = game.map.GetNationWithId(int.Parse(cardHt["nationId"].ToString()));
		cardType = (CardType)int.Parse(cardHt["cardType"].ToString());
		heldByPlayer = cardHt.ContainsKey("heldByPlayer") && bool.Parse(cardHt["heldByPlayer"].ToString());
		alreadyUsed = cardHt.ContainsKey("alreadyUsed") && bool.Parse(cardHt["alreadyUsed"].ToString());
	}

	public void SaveState(Hashtable cardHt) {
		cardHt["nationId"] = nation.nationId;
		cardHt["cardType"] = (int)cardType;
		cardHt["heldByPlayer"] = heldByPlayer;
		cardHt["alreadyUsed"] = alreadyUsed;
	}
}
