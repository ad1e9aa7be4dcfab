/*
 * Drives a computer-controlled player's turn. The Player setter subscribes to that player's
 * events, and the handlers reset a short delay whenever a turn starts or a phase changes. Update
 * counts that delay down on frames when this player is active and the game is running. Once the
 * delay has elapsed and the player's action queue is empty, Update picks the work for the current
 * phase and queues actions built by ActionFactory. In online games each queued action is also
 * passed to SendAction. Decisions for reinforcements, attacks, troop moves and fortification are
 * virtual and throw unless a subclass overrides them; the protected helpers score nations and
 * continents for those overrides.
 */
using System.Collections.Generic;
using UnityEngine;

public class CPUPlayerController : MonoBehaviour {
    /// <summary>
    /// The player this controller acts for. It is assigned only through the Player property, which
    /// also hooks up the event handlers.
    /// </summary>
    protected Player player;

    public Game game;
    public GameViewController gameViewController;

    /// <summary>
    /// Seconds left before the next decision. Update counts it down, and the event handlers set it
    /// again.
    /// </summary>
    protected float waitTime;

    /// <summary>
    /// Write-only. Assigning a player subscribes both handlers, so this controller reacts to that
    /// player's turn starts and executed actions.
    /// </summary>
    public Player Player {
        set {
            player = value;
            player.OnPlayerDidStartTurnEvent += HandlePlayerOnPlayerDidStartTurnEvent;
            player.OnActionDidExecuteEvent += HandlePlayerOnActionDidExecuteEvent;
        }
    }

    /// <summary>
    /// Removes the same two handlers the setter added, so the player's events no longer reach a
    /// destroyed controller.
    /// </summary>
    private void OnDestroy() {
        player.OnPlayerDidStartTurnEvent -= HandlePlayerOnPlayerDidStartTurnEvent;
        player.OnActionDidExecuteEvent -= HandlePlayerOnActionDidExecuteEvent;
    }

    /// <summary>
    /// Waits one second before the first decision of a turn. A disabled controller ignores the
    /// event and leaves the delay as it was.
    /// </summary>
    private void HandlePlayerOnPlayerDidStartTurnEvent(Player player) {
        if (!enabled) {
            return;
        }

        waitTime = 1.0f;
    }

    /// <summary>
    /// Reacts to actions the player has already executed, so any follow-up action is queued only
    /// after the effect is applied.
    /// </summary>
    private void HandlePlayerOnActionDidExecuteEvent(PlayerAction action) {
        if (!enabled) {
            return;
        }

        if (action.ActionType == PlayerActionType.ATTACK_ACTION) {
            AttackAction attackAction = action as AttackAction;

            // A successful conquest queues a switch to MOVING_TROOPS, so the next decision Update
            // makes goes to ThinkAboutMovingTroops.
            if (attackAction.ConqueredNation) {
                SetPlayerPhaseAction setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.MOVING_TROOPS);
                player.AddActionToQueue(setPlayerPhaseAction);

                if (gameViewController.OnlineGame) {
                    gameViewController.SendAction(setPlayerPhaseAction);
                }
            }
        }
        else if (action.ActionType == PlayerActionType.SET_PLAYER_PHASE_ACTION) {
            // After a phase change, the controller pauses 0.3 s before moving troops and 0.9 s
            // before any other phase.
            if (player.PlayerPhase == PlayerPhase.MOVING_TROOPS) {
                waitTime = 0.3f;
            }
            else {
                waitTime = 0.9f;
            }
        }
    }

    private void Update() {
        if (game.GetActivePlayer() != player) {
            return;
        }

        if (game.Finished) {
            return;
        }

        // Once the delay is used up, it is held at 0 instead of going negative. Every later frame
        // then passes this check until a handler sets a new delay. For example, with a 0.3 s delay
        // at 60 fps, about 18 frames are skipped.
        waitTime -= Time.deltaTime;
        if (waitTime > 0) {
            return;
        }
        else if (waitTime < 0) {
            waitTime = 0;
        }

        // New decisions are made only when the queue is empty, so the actions from one decision
        // all run before the next one. Phases without a case do nothing.
        if (player.ActionQueue.Count == 0) {
            switch (player.PlayerPhase) {
                case PlayerPhase.REINFORCEMENTS:
                    gameViewController.playersBanner.UpdateStatus(Localization.Instance.Localize("INCORPORANDO"));
                    TryUseMultipleCards();
                    ThinkAboutReinforcements();
                    break;
                case PlayerPhase.CONTINENT_REINFORCEMENTS:
                    ThinkAboutContinentalReinforcements();
                    break;
                case PlayerPhase.ATTACK:
                    gameViewController.playersBanner.UpdateStatus(Localization.Instance.Localize("AttackingTitle"));
                    ThinkNextAttack();
                    break;
                case PlayerPhase.MOVING_TROOPS:
                    ThinkAboutMovingTroops();
                    break;
                case PlayerPhase.FORTIFY:
                    gameViewController.playersBanner.UpdateStatus(Localization.Instance.Localize("REAGRUPANDO"));
                    ThinkAboutFortifications();
                    break;
                case PlayerPhase.END_TURN:
                    TryUseSingleCards();

                    // Two or more conquests in the turn always earn a card. Exactly one conquest
                    // earns a card only while exchangesMade is below 3, so one conquest with
                    // exchangesMade at 3 earns nothing.
                    if (player.NumberOfConqueredNationsInTurn >= 2 ||
                        (player.NumberOfConqueredNationsInTurn == 1 && player.exchangesMade < 3)) {
                        Card card = game.PickCard();
                        GiveCardAction giveCardAction = ActionFactory.Instance.CreateGiveCardAction(player, card, game.currentCardIndex, game.cardsList);
                        player.AddActionToQueue(giveCardAction);

                        if (gameViewController.OnlineGame) {
                            gameViewController.SendAction(giveCardAction);
                        }
                    }

                    // The end-turn action is queued after the card action, so any card is given
                    // before the turn ends.
                    EndTurnAction endTurnAction = ActionFactory.Instance.CreateEndTurnAction(player);
                    player.AddActionToQueue(endTurnAction);

                    if (gameViewController.OnlineGame) {
                        gameViewController.SendAction(endTurnAction);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Queues one single-nation reinforcement for each unused card whose nation the player owns.
    /// The shared nationToAdd field is overwritten for every matching card, so after the loop it
    /// holds the last matching card's nation.
    /// </summary>
    public void TryUseSingleCards() {
        foreach (Card card in player.Cards) {
            if (!card.AlreadyUsed && player.NationsOwned.Contains(card.Nation)) {
                CardsViewController.Instance.nationToAdd = card.Nation;
                SingleNationReinforcement singleNationReinforcementAction = ActionFactory.Instance.CreateSingleNationReinforcementAction(player, card);
                player.AddActionToQueue(singleNationReinforcementAction);

                if (gameViewController.OnlineGame) {
                    gameViewController.SendAction(singleNationReinforcementAction);
                }
            }
        }
    }

    /// <summary>
    /// Tries ordered triples of three distinct card objects and stops all three loops at the first
    /// valid triple. A triple is valid if all three cards have the same type, if any of them is a
    /// JOKER, or if all three types differ.
    /// </summary>
    public void TryUseMultipleCards() {
        List<Card> cardsToUse = new List<Card>();

        if (player.Cards.Count >= 3) {
            foreach (Card card in player.Cards) {
                foreach (Card secondCard in player.Cards) {
                    foreach (Card thirdCard in player.Cards) {
                        if (card != secondCard && secondCard != thirdCard && card != thirdCard) {
                            bool isValidCombo = false;

                            if (card.CardType == secondCard.CardType && secondCard.CardType == thirdCard.CardType) {
                                isValidCombo = true;
                            }
                            else if (thirdCard.CardType == CardType.JOKER) {
                                isValidCombo = true;
                            }
                            else if (card.CardType == CardType.JOKER) {
                                isValidCombo = true;
                            }
                            else if (secondCard.CardType == CardType.JOKER) {
                                isValidCombo = true;
                            }
                            else if (secondCard.CardType == CardType.JOKER && card.CardType == CardType.JOKER) {
                                isValidCombo = true;
                            }
                            else if (secondCard.CardType == CardType.JOKER && thirdCard.CardType == CardType.JOKER) {
                                isValidCombo = true;
                            }
                            else if (card.CardType == CardType.JOKER && thirdCard.CardType == CardType.JOKER) {
                                isValidCombo = true;
                            }
                            else if (card.CardType != secondCard.CardType && secondCard.CardType != thirdCard.CardType && card.CardType != thirdCard.CardType) {
                                isValidCombo = true;
                            }

                            if (isValidCombo) {
                                cardsToUse.Add(card);
                                cardsToUse.Add(secondCard);
                                cardsToUse.Add(thirdCard);
                            }
                        }

                        // The cards are added only when a combo is found, so a non-empty list
                        // means the search is finished. The same check breaks out of each
                        // enclosing loop in turn.
                        if (cardsToUse.Count != 0) {
                            break;
                        }
                    }

                    if (cardsToUse.Count != 0) {
                        break;
                    }
                }

                if (cardsToUse.Count != 0) {
                    break;
                }
            }
        }

        // Sets the exchange bonus from exchangesMade: 0 gives 3, 1 gives 7, then 10 + 5 for each
        // exchange past two (2 gives 10, 3 gives 15, 4 gives 20). This method reads exchangesMade
        // but does not change it.
        if (cardsToUse.Count != 0) {
            int reinforcements = 0;
            switch (player.exchangesMade) {
                case 0:
                    reinforcements = 3;
                    break;
                case 1:
                    reinforcements = 7;
                    break;
                default:
                    reinforcements = 10 + (player.exchangesMade - 2) * 5;
                    break;
            }

            ReinforceAndDeleteCards reinforceAndDeleteCardsAction = ActionFactory.Instance.CreateReinforceAndDeleteCardsAction(player, reinforcements, cardsToUse);
            player.AddActionToQueue(reinforceAndDeleteCardsAction);

            if (gameViewController.OnlineGame) {
                gameViewController.SendAction(reinforceAndDeleteCardsAction);
            }
        }
    }

    /// <summary>
    /// Places each owned continent's bonus (continent.value) one troop at a time, cycling round
    /// that continent's nations that have an intercontinental connection. For example, a value of 3
    /// over nations A (border), B and C (border) gives A two troops and C one. The while loop ends
    /// only when the whole bonus has been placed, so it needs at least one such nation in any
    /// continent with a positive value.
    /// </summary>
    private void ThinkAboutContinentalReinforcements() {
        Dictionary<Nation, int> nationsWithNewTroops = new Dictionary<Nation, int>();

        List<Continent> continentsOwned = player.GetOwnedContinents();
        foreach (Continent continent in continentsOwned) {
            int reinforcements = continent.value;

            int i = 0;
            while (reinforcements > 0) {
                Nation nationInContinent = continent.nations[i];

                if (nationInContinent.HasIntercontinentalConnection()) {
                    if (nationsWithNewTroops.ContainsKey(nationInContinent)) {
                        nationsWithNewTroops[nationInContinent] = nationsWithNewTroops[nationInContinent] + 1;
                    }
                    else {
                        nationsWithNewTroops[nationInContinent] = 1;
                    }

                    reinforcements -= 1;
                }

                i = (i + 1) % continent.nations.Count;
            }
        }

        // A single action carries every placement. It is queued even when no continent is owned
        // and the dictionary is empty.
        PlaceTroopAction placeTroopAction = ActionFactory.Instance.CreatePlaceTroopAction(player, nationsWithNewTroops);
        player.AddActionToQueue(placeTroopAction);

        if (gameViewController.OnlineGame) {
            gameViewController.SendAction(placeTroopAction);
        }

        // With the digital turn type the player moves on to ATTACK. Otherwise it goes straight to
        // END_TURN, skipping the attack and fortify phases.
        if (gameViewController.game.TurnType == TurnType.DIGITAL_TURN_TYPE) {
            SetPlayerPhaseAction setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.ATTACK);
            player.AddActionToQueue(setPlayerPhaseAction);

            if (gameViewController.OnlineGame) {
                gameViewController.SendAction(setPlayerPhaseAction);
            }
        }
        else {
            SetPlayerPhaseAction setPlayerPhaseAction = ActionFactory.Instance.CreateSetPlayerPhaseAction(player, PlayerPhase.END_TURN);
            player.AddActionToQueue(setPlayerPhaseAction);

            if (gameViewController.OnlineGame) {
                gameViewController.SendAction(setPlayerPhaseAction);
            }
        }
    }

    protected struct NationOffensivePossibility {
        public Nation nation;
        public float offensiveCapacity;
    }

    /// <summary>
    /// The base class makes no decision for this phase. A subclass must override it before the
    /// player reaches this phase, or Update throws.
    /// </summary>
    protected virtual void ThinkNextAttack() {
        throw new UnityException("ThinkNextAttack needs implementation");
    }

    protected virtual void ThinkAboutMovingTroops() {
        throw new UnityException("ThinkAboutMovingTroops needs implementation");
    }

    protected virtual void ThinkAboutFortifications() {
        throw new UnityException("ThinkAboutFortifications needs implementation");
    }

    /// <summary>
    /// Totals the troops that enemy-owned neighbours could attack with, which is each neighbour's
    /// troops minus one. Neighbours with no owner are left out. For example, enemy neighbours with
    /// 4 and 1 troops give 3 + 0 = 3. The Max keeps the result at zero or above if some neighbour
    /// has no troops.
    /// </summary>
    protected int CalculateTroopsNeededToDefend(Nation nation) {
        if (nation == null) {
            return 0;
        }

        int troopCount = 0;
        foreach (Nation neighbour in nation.connections) {
            if (neighbour.Owner != null && neighbour.Owner != player) {
                troopCount += neighbour.Troops - 1;
            }
        }

        return Mathf.Max(troopCount, 0);
    }

    /// <summary>
    /// Divides the troops this nation can move (troops minus one) by what non-player neighbours can
    /// attack with, then scales the result by the nation's size. For example, 7 troops with
    /// non-player neighbours of 3 and 1 troops gives 6 / 2 = 3, then multiplied by min(3, 2) gives
    /// 6. A nation with one troop or fewer scores 0.
    /// </summary>
    protected float CalculateOffensiveCapacity(Nation nation) {
        int troopsAvailable = nation.Troops - 1;
        float offensiveCapacity = 0;

        if (troopsAvailable > 0) {
            int neighborsTroops = 0;
            int totalNeighborsTroops = 0;

            foreach (Nation neighbor in nation.connections) {
                if (neighbor.Owner != player) {
                    int neighborTroops = neighbor.Troops;
                    if (neighborTroops > 1) {
                        neighborsTroops += neighborTroops - 1;
                    }
                    totalNeighborsTroops += neighborTroops;
                }
            }

            // If every non-player neighbour has at most one troop, nothing can hit back, and the
            // score is simply the number of available troops.
            if (totalNeighborsTroops == 0 || neighborsTroops == 0) {
                offensiveCapacity = troopsAvailable;
            }
            else {
                offensiveCapacity = (float) troopsAvailable / neighborsTroops;
            }
        }

        // This factor grows with the number of available troops: 1 gives about 0.33, 3 gives 1, 6
        // gives 2, and 9 or more is capped at 3. The factor favours nations with large stacks.
        offensiveCapacity = offensiveCapacity *  Mathf.Min(3f, troopsAvailable / 3f);

        return offensiveCapacity;
    }

    protected virtual bool ThinkAboutReinforcements() {
        throw new UnityException("ThinkAboutReinforcements needs implementation");
    }

    /// <summary>
    /// For each owned nation, adds its defence need once for every intercontinental connection, so
    /// a nation with several outside links counts several times. Returns the continent with the
    /// strictly largest total. Ties keep the earlier continent, and the result is null when the
    /// list is empty or every total is zero.
    /// </summary>
    protected Continent GetContinentInMostDangerousSituation(List<Continent> continentsOwned) {
        Continent mostDangerousContinent = null;
        int maximumTroopsConfigurationNeeded = 0;

        foreach (Continent continent in continentsOwned) {
            int troopsNeeded = 0;

            foreach (Nation nation in continent.nations) {
                if (nation.Owner == player) {
                    foreach (Nation connection in nation.connections) {
                        if (Nation.IsConnectionIntercontinental(nation, connection)) {
                            troopsNeeded += CalculateTroopsNeededToDefend(nation);
                        }
                    }
                }
            }

            if (troopsNeeded > maximumTroopsConfigurationNeeded) {
                mostDangerousContinent = continent;
                maximumTroopsConfigurationNeeded = troopsNeeded;
            }
        }

        return mostDangerousContinent;
    }

    protected struct ContinentToConquer {
        public Continent continent;
        public float points;
    }

    /// <summary>
    /// Scores every continent the player does not fully own but holds at least one nation in. The
    /// score is the player's share of the continent's nations multiplied by its share of the
    /// continent's troops. For example, 2 of 4 nations and 6 of 12 troops gives 0.25.
    /// </summary>
    protected List<ContinentToConquer> GetContinentsToConquer() {
        List<ContinentToConquer> continentsToConquer = new List<ContinentToConquer>();

        foreach (Continent continent in player.game.map.continents) {
            if (!continent.IsOwnedBy(player)) {
                float nationsOwned = continent.GetNationCountOwnedBy(player);
                if (nationsOwned == 0) {
                    continue;
                }

                float nationsTotal = continent.nations.Count;
                float nationsRatio = 1;

                if (nationsTotal > 0) {
                    nationsRatio = nationsOwned / nationsTotal;
                }

                float playerTroops = continent.GetTroopCountOwnedBy(player);
                float continentTroops = continent.GetTroopCount();
                float troopsRatio = playerTroops / continentTroops;

                float points = nationsRatio * troopsRatio;

                //Objective
                if (game.GameType == GameType.OBJECTIVE_GAME_TYPE) {
                    // In objective games the score is raised by 25% when the manager returns 1 and
                    // by 10% when it returns 2, so 0.25 becomes 0.3125 or 0.275.
                    int relationship = ObjectiveManager.getContinentToConquer(player.objectiveId, continent);
                    if (relationship == 1) {
                        points = points * 1.25f;
                    }
                    else if (relationship == 2) {
                        points = points * 1.10f;
                    }
                }

                ContinentToConquer continentToConquer = new ContinentToConquer();
                continentToConquer.continent = continent;
                continentToConquer.points = points;

                continentsToConquer.Add(continentToConquer);
            }
        }

        // The comparator returns 1 when x has fewer points, so the list comes back sorted from
        // highest score to lowest.
        continentsToConquer.Sort(delegate (ContinentToConquer x, ContinentToConquer y) {
            if (x.points < y.points) {
                return 1;
            }
            else if (x.points > y.points) {
                return -1;
            }
            else {
                return 0;
            }
        });

        return continentsToConquer;
    }

    /// <summary>
    /// Returns three times the average troop count of enemy-owned neighbours, with the fraction
    /// dropped. For example, neighbours with 2 and 3 troops give 15 / 2 = 7.5, which becomes 7.
    /// Nations with no enemy neighbours return 0.
    /// </summary>
    protected int CalculateTroopsNeededToAttack(Nation nation) {
        int possibleNeighbors = 0;
        int troops = 0;

        foreach (Nation neighbor in nation.connections) {
            if (neighbor.Owner != null && neighbor.Owner != player) {
                possibleNeighbors++;
                troops += neighbor.Troops;
            }
        }

        if (possibleNeighbors > 0) {
            return (int) ((float) (troops * 3) / possibleNeighbors);
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Returns true as soon as any listed continent contains the nation. An empty list returns
    /// false.
    /// </summary>
    protected bool IsNationInContinents(List<Continent> continents, Nation nation) {
        foreach (Continent continent in continents) {
            if (continent.nations.Contains(nation)) {
                return true;
            }
        }
        return false;
    }
}
