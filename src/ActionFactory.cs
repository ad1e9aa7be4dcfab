/*
 * Creates game action components and gives each one a sequential id taken from lastActionId.
 * Actions that have a prefab assigned in the inspector (place troop, attack, move troop) are built
 * by instantiating that prefab and fetching the component from the copy. The rest are built by
 * creating an empty named GameObject and adding the component to it. Every create method passes
 * the current id to Init and only then increments it, so ids follow creation order starting from
 * the field's value. Callers reach the factory through Instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionFactory : MonoBehaviour
{
    public UnityEngine.Object placeTroopActionPrefab;
    public UnityEngine.Object attackActionPrefab;
    public UnityEngine.Object moveTroopActionPrefab;

    /// <summary>
    /// The next id to hand out. It is read before it is incremented, so the first action gets 0 and
    /// the second gets 1. The field is public, so any outside write shifts the sequence for all
    /// later actions.
    /// </summary>
    public int lastActionId = 0;

    /// <summary>
    /// Searches the scene with FindObjectOfType on every access instead of caching the result. It
    /// returns null when the scene has no ActionFactory.
    /// </summary>
    public static ActionFactory Instance
    {
        get
        {
            return FindObjectOfType(typeof(ActionFactory)) as ActionFactory;
        }
    }

    public EndTurnAction CreateEndTurnAction(Player actionOrigin)
    {
        // Actions without a prefab live on a fresh GameObject whose name only labels it in the
        // hierarchy.
        GameObject endTurnGameObject = new GameObject("End Turn Action");
        EndTurnAction endTurnAction = endTurnGameObject.AddComponent<EndTurnAction>();
        endTurnAction.Init(lastActionId, actionOrigin);
        lastActionId++;
        return endTurnAction;
    }

    public PlaceTroopAction CreatePlaceTroopAction(Player actionOrigin, Dictionary<Nation, int> troops)
    {
        // The prefab must carry a PlaceTroopAction component. The `as GameObject` cast gives null
        // if the instantiated object is not a GameObject.
        GameObject placeTroopGameObject = Instantiate(placeTroopActionPrefab) as GameObject;

        PlaceTroopAction placeTroopAction = placeTroopGameObject.GetComponent<PlaceTroopAction>();
        placeTroopAction.Init(lastActionId, actionOrigin, troops);

        lastActionId++;
        return placeTroopAction;
    }

    public SetPlayerPhaseAction CreateSetPlayerPhaseAction(Player actionOrigin, PlayerPhase phase)
    {
        GameObject setPhaseGameObject = new GameObject("Set Player Phase");
        SetPlayerPhaseAction setPhaseAction = setPhaseGameObject.AddComponent<SetPlayerPhaseAction>();
        setPhaseAction.Init(lastActionId, actionOrigin, phase);

        lastActionId++;
        return setPhaseAction;
    }

    public AttackAction CreateAttackAction(Player actionOrigin, Nation attackFrom, Nation attackTo)
    {
        GameObject attackGameObject = Instantiate(attackActionPrefab) as GameObject;
        AttackAction attackAction = attackGameObject.GetComponent<AttackAction>();
        attackAction.Init(lastActionId, actionOrigin, attackFrom, attackTo);

        lastActionId++;
        return attackAction;
    }

    /// <summary>
    /// Follows the same prefab path as CreateAttackAction, but also hands the losses for both sides
    /// and both dice lists to Init.
    /// </summary>
    public AttackAction CreateAttackActionWithOutcome(Player actionOrigin, Nation attackFrom, Nation attackTo, int attackingLosses, int defendingLosses, List<int> attackingDices, List<int> defendingDices)
    {
        GameObject attackGameObject = Instantiate(attackActionPrefab) as GameObject;
        AttackAction attackAction = attackGameObject.GetComponent<AttackAction>();
        attackAction.Init(lastActionId, actionOrigin, attackFrom, attackTo, attackingLosses, defendingLosses, attackingDices, defendingDices);

        lastActionId++;
        return attackAction;
    }

    public MoveTroopAction CreateMoveTroopAction(Player actionOrigin, Nation fromNation, Nation toNation, int troops)
    {
        GameObject moveTroopGameObject = Instantiate(moveTroopActionPrefab) as GameObject;
        MoveTroopAction moveTroopAction = moveTroopGameObject.GetComponent<MoveTroopAction>();
        moveTroopAction.Init(lastActionId, actionOrigin, fromNation, toNation, troops);

        lastActionId++;
        return moveTroopAction;
    }

    public ReinforceAndDeleteCards CreateReinforceAndDeleteCardsAction(Player actionOrigin, int troopAmount, List<Card> cards)
    {
        GameObject reinforceAndDeteleCardsGameObject = new GameObject("Reinforce And Delete Cards Action");
        ReinforceAndDeleteCards reinforceAndDeleteCards = reinforceAndDeteleCardsGameObject.AddComponent<ReinforceAndDeleteCards>();
        reinforceAndDeleteCards.Init(lastActionId, actionOrigin, troopAmount, cards);
        lastActionId++;
        return reinforceAndDeleteCards;
    }

    public SingleNationReinforcement CreateSingleNationReinforcementAction(Player actionOrigin, Card card)
    {
        GameObject singleCardGameObject = new GameObject("Single Card Reinforcement Action");
        SingleNationReinforcement singleCardReinforcement = singleCardGameObject.AddComponent<SingleNationReinforcement>();
        singleCardReinforcement.Init(lastActionId, actionOrigin, card);
        lastActionId++;
        return singleCardReinforcement;
    }

    /// <summary>
    /// The deck index and the deck list go to Init unchanged, and the factory does not check them.
    /// </summary>
    public GiveCardAction CreateGiveCardAction(Player actionOrigin, Card card, int deckIndex, List<Card> deck)
    {
        GameObject giveCardGameObject = new GameObject("Give Card Action");
        GiveCardAction giveCardAction = giveCardGameObject.AddComponent<GiveCardAction>();

        giveCardAction.Init(lastActionId, actionOrigin, card, deckIndex, deck);

        lastActionId++;
        return giveCardAction;
    }
}
