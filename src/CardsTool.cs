/*
 * Starting this tool either shows the card the active player received this turn or, when none was
 * received, queues a reinforcement for each unused card whose nation the local active player owns.
 * It then waits one second if any reinforcement was queued, and queues and, in online games, sends
 * an end-turn action.
 */
using System.Collections;
using UnityEngine;

public class CardsTool : LocalPlayerTool
{
    public override void OnEnable()
    {
        base.OnEnable();

        StartCoroutine(checkExchangeAndShowCard());       
    }

	IEnumerator checkExchangeAndShowCard()
	{
		Player player = Game.Instance.GetActivePlayer();
		if(player.hasReceivedCardThisTurn)
		{
			SingleCardViewController.Instance.ShowCardForPlayer(localPlayer);
		}
		else
		{
			// Only the reinforcement loop checks IsPlayerLocal. The end-turn action is queued for
			// the active player whether or not that player is local.
			bool hasMadeReinforcement = false;
			if(gameViewController.IsPlayerLocal(player))
			{
				foreach(Card card in player.Cards)
				{
					if(card.Nation.Owner == player && card.AlreadyUsed == false)
					{
						hasMadeReinforcement = true;
						SingleNationReinforcement action = ActionFactory.Instance.CreateSingleNationReinforcementAction(player, card);
						player.AddActionToQueue(action);
						if (gameViewController.OnlineGame)
						{
							gameViewController.SendAction(action);
						}
					}
				}	
			}
			
			if(hasMadeReinforcement)
			{
				yield return new WaitForSeconds(1f);
			}
			
			EndTurnAction endTurnAction = ActionFactory.Instance.CreateEndTurnAction(player);
			player.AddActionToQueue(endTurnAction);
			if (gameViewController.OnlineGame)
			{
				gameViewController.SendAction(endTurnAction);
			}
		}
    }

    public override void UpdateUserInterface()
    {
        this.gameViewController.incorporacion.SetActive(false);
        this.gameViewController.ataque.SetActive(false);
        gameViewController.StatusButton.gameObject.SetActive(false);
    }
}
