/*
 * Shows the card a player just drew and then finishes that player's turn. ShowCardForPlayer fills
 * the panel from the newest card and remembers the nation when the player owns it. Close starts
 * checkExchangeAndEndTurn, which queues reinforcement actions for a local player's unused owned
 * cards and then an end-turn action, sending both over the network in online games. Close also
 * decides whether to show an ad.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine.UI;

public class SingleCardViewController : MonoBehaviour
{
	public GameObject singleCardPanel;
	public Image icon;
	public Text NationName;
	public Text info;
	public Sprite baloon, cannon, ship, joker;
	public Nation nation;
	public bool armiesGiven;

	public static SingleCardViewController Instance
	{
		get
		{
			return FindObjectOfType(typeof(SingleCardViewController)) as SingleCardViewController;
		}
	}

	public void ShowCardForPlayer(Player p)
	{
		nation = null;
		armiesGiven = false;
		singleCardPanel.SetActive(true);
		// Last throws when the player has no cards, so this must be called only after a card has
		// been added. A card type outside the four cases keeps the previous sprite.
		Card card = p.Cards.Last();
		switch(card.CardType)
		{
		case CardType.BALOON:
			icon.sprite = baloon;
			break;
		case CardType.CANNON:
			icon.sprite = cannon;
			break;
		case CardType.SHIP:
			icon.sprite = ship;
			break;
		case CardType.JOKER:
			icon.sprite = joker;
			break;
		}

		NationName.text = Localization.Instance.Localize(card.Nation.localizationKey).ToUpper();
		if(card.Nation.Owner == p)
		{
			// The count is only text for the message; the troops are added by the reinforcement
			// actions in checkExchangeAndEndTurn.
			info.text = String.Format(Localization.Instance.Localize("TroopsWillBeAddedToNation"), SingleNationReinforcement.TROOPS_PER_CARD, Localization.Instance.Localize(card.Nation.localizationKey));
			this.nation = card.Nation;
			this.armiesGiven = true;
		}
		else
		{
			info.text = String.Format(Localization.Instance.Localize("YouDontHaveThisNation"), SingleNationReinforcement.TROOPS_PER_CARD);
		}
	}	

	public void Close()
	{
		AudioManager.instance.PlaySfx("snd_paper");
		// StartCoroutine runs the coroutine up to its first yield before returning. When no
		// reinforcement is made, the end-turn action is therefore already queued before the ad
		// check below runs.
		StartCoroutine(this.checkExchangeAndEndTurn());

		// An ad is shown only after at least 3 turns without one, and only for a human active
		// player whose name equals the saved PlayerName; showing it resets the count to 0.
		if (Game.Instance.turnNoAds >= 3)
		{
			if (Game.Instance.GetActivePlayer().playerType == PlayerType.HUMAN_PLAYER_TYPE && Game.Instance.GetActivePlayer().playerName.Equals(PlayerPrefs.GetString("PlayerName")))
			{
				Game.Instance.turnNoAds = 0;
				PublicityController.Instance.ShowPublicity(PlayerPrefs.HasKey("fnaInGame"), PlacementsEnum.IN_GAME, "In-Game Ad", true);
			}
		}		
	}
	
    IEnumerator checkExchangeAndEndTurn()
    {
		// The glow uses the nation remembered by ShowCardForPlayer, so it appears only when that
		// last card's nation belongs to the player.
		if (armiesGiven)
		{
        	Glow.CreateGlowFor(nation, true);
		}
		
		singleCardPanel.SetActive(false);
        Player p = Game.Instance.GetActivePlayer();
        bool hasMadeReinforcement = false;
        if (GameViewController.Instance.IsPlayerLocal(p))
        {
            // Every card is checked, not just the one shown. Each owned, unused card gets its own
            // SingleNationReinforcement action, queued locally and also sent when the game is
            // online.
            foreach (Card card in p.Cards)
            {
                if (card.Nation.Owner == p)
                {
                    if (!card.AlreadyUsed)
                    {
                        hasMadeReinforcement = true;
                        SingleNationReinforcement reinforcement = ActionFactory.Instance.CreateSingleNationReinforcementAction(p, card);
                        p.AddActionToQueue(reinforcement);
                        if (GameViewController.Instance.OnlineGame)
                        {
                            GameViewController.Instance.SendAction(reinforcement);
                        }
                    }
                }
            }
        }
        // Waits one second only when a reinforcement was queued, which delays the end turn behind
        // it.
        if (hasMadeReinforcement == true)
        { 
            yield return new WaitForSeconds(1f);
        }
        // The end-turn action is queued for every player, local or not. Only the reinforcement
        // step depends on IsPlayerLocal.
        EndTurnAction action = ActionFactory.Instance.CreateEndTurnAction(p);
        p.AddActionToQueue(action);
        if (GameViewController.Instance.OnlineGame)
        {
            GameViewController.Instance.SendAction(action);
        }
    }
}
