/*
 * Shows the active player's cards, tracks which ones are selected and decides whether the
 * selection can be traded for troops. ShowCardsForPlayer spawns one UI_Card per card. Each
 * selection change calls checkForExchange, which enables the exchange button and computes
 * exchangeAmount. UseCard then queues a ReinforceAndDeleteCards action for that amount. Exchanging
 * is possible only for the local player during the reinforcements phase.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CardsViewController : MonoBehaviour 
{
	public GameObject NoCards;
	public GameObject cardsPanel;
	/// <summary>
	/// Holds the currently selected card views in selection order, not all the spawned card
	/// objects.
	/// </summary>
	public List<UI_Card> cards;
	public GameObject cardsContainer, cardPrefab;
	public Button ExchangeButton;
	public Player player;
	public int exchangeAmount;
	public GameViewController gvc;
	public GameObject infoText;
	public Button back;
	public int firstExchange;
	public int secondExchange;
	public int thirdExchange;
	public int exchangesAfter3;
	public Nation nationToAdd;

	public static CardsViewController Instance{
		get {
			return FindObjectOfType (typeof(CardsViewController)) as CardsViewController;
		}
	}

	void Awake(){
		cards = new List<UI_Card> ();
	}

	public void ShowCardsForPlayer(Player player){
		// Clears the previous selection only; Close is what destroys the old card objects.
		cards.Clear ();
		cardsPanel.SetActive (true);
		this.player = player;
		if (player.Cards.Count == 0) {
			NoCards.SetActive(true);
		} else {
			foreach (Card card in player.Cards) {
				GameObject go = Instantiate(cardPrefab);
				var ui_card = go.GetComponent<UI_Card>();
				ui_card.Init(card);
				go.transform.SetParent (cardsContainer.transform);
				go.transform.localScale = new Vector3(1, 1, 1);
			}
			NoCards.SetActive(false);
		}
		ExchangeButton.interactable = false;
		// Tells the player why exchanging is unavailable: either it is not the local player's turn
		// or the game is not in the reinforcements phase.
		if (!gvc.IsPlayerLocal(Game.Instance.GetActivePlayer()))
		{
			infoText.SetActive(true);
			infoText.GetComponentInChildren<Text>().text = Localization.Instance.Localize ("CanOnlyExchangeCardsOnYourTurn");
		}
		else if (Game.Instance.GetActivePlayer().PlayerPhase != PlayerPhase.REINFORCEMENTS)
		{
			infoText.SetActive (true);
			infoText.GetComponentInChildren<Text>().text = Localization.Instance.Localize ("CanOnlyExchangeCardsOnReinforcement");
		}
	}

	public void Close(){
		cardsPanel.SetActive (false);
		foreach (Transform child in cardsContainer.transform ){
			Destroy(child.gameObject);
		}
		back.interactable = true;
		infoText.SetActive (false);
	}

	public void cardSelected(UI_Card card){
		cards.Add (card);
		List<Card> cardsList = new List<Card> ();
		foreach (UI_Card ui_card in cards) {
			cardsList.Add(ui_card.card);
		}
		checkForExchange (cardsList, false);
	}

	public void cardDeselected(UI_Card card){
		cards.Remove (card);
		List<Card> cardsList = new List<Card> ();
		foreach (UI_Card ui_card in cards) {
			cardsList.Add(ui_card.card);
		}
		checkForExchange (cardsList, false);
	}

	/// <summary>
	/// Returns true only when justChecking is set and the three cards form a valid set. Otherwise
	/// it always returns false, and its effect is the button state and the info text.
	/// </summary>
	public bool checkForExchange( List<Card> cardsList, bool justChecking){
        if (!GameViewController.Instance.IsPlayerLocal(Game.Instance.GetActivePlayer())){
            return false;
        }
        ExchangeButton.interactable = false;
        if (Game.Instance.GetActivePlayer().PlayerPhase == PlayerPhase.REINFORCEMENTS) {
			if(cardsList.Count == 3){
				// A set qualifies when all three types match, when at least one card is a joker,
				// or when all three types differ.
				if( 
					(cardsList[0].CardType == cardsList[1].CardType && cardsList[1].CardType == cardsList[2].CardType) // INFANTRY INFANTRY INFANTRY / CAVALRY CAVALRY CAVALRY / CANNON CANNON CANNON
					|| (cardsList[0].CardType == CardType.JOKER || cardsList[1].CardType == CardType.JOKER || cardsList[2].CardType == CardType.JOKER) // JOKER + XXX
					|| (cardsList[0].CardType == CardType.JOKER && cardsList[1].CardType == CardType.JOKER) || (cardsList[1].CardType == CardType.JOKER && cardsList[2].CardType == CardType.JOKER) || (cardsList[0].CardType == CardType.JOKER && cardsList[2].CardType == CardType.JOKER) //JOKER JOKER XXX
					|| (cardsList[0].CardType != cardsList[1].CardType && cardsList[1].CardType != cardsList[2].CardType && cardsList[0].CardType != cardsList[2].CardType) //CANNON CAV INF
				) {
					if (justChecking)
						return true;
					ExchangeButton.interactable = true;
					// The reward grows with the player's exchange count. A count of 0 gives
					// firstExchange and 1 gives secondExchange; after that it is thirdExchange
					// plus exchangesAfter3 per extra exchange. For example, with thirdExchange 10
					// and exchangesAfter3 5, a fifth exchange (count 4) gives 10 + 2 × 5 = 20.
					switch(player.exchangesMade){
					case 0:
						exchangeAmount = firstExchange;
						break;
					case 1:
						exchangeAmount = secondExchange;
						break;
					default:
						exchangeAmount = thirdExchange + (player.exchangesMade - 2) * exchangesAfter3;
						break;
					}
					infoText.SetActive(true);
					infoText.GetComponentInChildren<Text> ().text = string.Format(Localization.Instance.Localize ("TroopsWillBeAdded"), exchangeAmount);
				}
			}else{
				infoText.SetActive(false);
				return false;
			}
		}
		return false;
	}
	public void UseCard(){
		// Close destroys the card objects, but Unity defers Destroy until after the current frame,
		// so the selected UI_Card references can still be read below.
		Close ();
		List<Card> cardsList = new List<Card> ();
		foreach (UI_Card ui_card in cards) {
			cardsList.Add(ui_card.card);
		}

		ReinforceAndDeleteCards reinforceAndDeleteCardsAction = ActionFactory.Instance.CreateReinforceAndDeleteCardsAction (player, exchangeAmount, cardsList);
		player.AddActionToQueue(reinforceAndDeleteCardsAction);
		// The action is always queued on the player locally; in online games it is also sent out
		// through the view controller.
		if (gvc.OnlineGame){
			gvc.SendAction(reinforceAndDeleteCardsAction);
		}

		GameViewController.Instance.CardExchangeButton.SetActive(false);
	}
}
