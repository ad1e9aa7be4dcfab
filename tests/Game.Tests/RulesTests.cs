/*
 * Checks the game rules on a real offline game built by OfflineTests.NewGame: attack dice,
 * card-exchange values and valid sets, objectives, and normal-round reinforcements. Each test sets
 * state directly on the game, its players and its nations. It then calls the engine's own code
 * (ActionFactory, checkForExchange, ObjectiveManager, StartTurn) and compares the result with
 * values worked out by hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the offline jobs rest on, in a game started through the scene builders.</summary>
public class RulesTests
{
	[Fact]
	public void DiceAreComparedHighToLowDefenderWinsTiesAndLossesApply ()
	{
		Game game = OfflineTests.NewGame ();
		Player human = OfflineTests.Human (game);
		(Nation from, Nation to) = OfflineTests.Front (human, 4);
		PlayerPrefs.SetInt ("showDice", 0);
		// Twelve seeds give varied yet repeatable dice. Troops are reset to 4 on every pass, so
		// each run starts from the same board.
		for (int seed = 0; seed < 12; seed++) {
			UnityEngine.Random.InitState (seed);
			// Three dice each and no conquest possible.
			from.Troops = 4;
			to.Troops = 4;
			AttackAction attack = ActionFactory.Instance.CreateAttackAction (human, from, to);
			Assert.Equal (3, attack.AttackingDice.Count);
			Assert.Equal (3, attack.DefendingDice.Count);
			Assert.Equal (attack.AttackingDice.OrderByDescending (d => d), attack.AttackingDice);
			Assert.Equal (attack.DefendingDice.OrderByDescending (d => d), attack.DefendingDice);
			// Dice are paired by position after the descending sort, and a defender only loses on
			// a strictly higher attacking die. For example, 6,4,2 against 5,4,3 gives one defender
			// loss: the 4–4 tie and 2 against 3 go to the defender. From then drops to 2 and to
			// drops to 3.
			int defenderLosses = Enumerable.Range (0, 3).Count (i => attack.AttackingDice [i] > attack.DefendingDice [i]);
			human.AddActionToQueue (attack);
			// Two frames are enough for the queued attack to be resolved before troops are read.
			EngineLoop.RunFrames (2);
			Assert.Equal (4 - (3 - defenderLosses), from.Troops);
			Assert.Equal (4 - defenderLosses, to.Troops);
		}
	}

	[Fact]
	public void CardExchangesGiveFourSevenTenThenFiveMoreForValidSetsOnly ()
	{
		Game game = OfflineTests.NewGame ();
		Player human = OfflineTests.Human (game);
		Play.Run ("call GameViewController.ShowCards");
		var view = Play.Find<CardsViewController> ();
		// Of returns the skip-th card of a type in the game's deck, so the three SHIP cards are
		// distinct cards.
		Card Of (CardType type, int skip = 0) => game.cardsList.Where (c => c.CardType == type).Skip (skip).First ();
		var same = new List<Card> { Of (CardType.SHIP), Of (CardType.SHIP, 1), Of (CardType.SHIP, 2) };
		// The value depends only on exchangesMade: 4, 7 and 10, then 5 more each time. The loop
		// sets the counter directly instead of making real exchanges.
		int[] expected = { 4, 7, 10, 15, 20 };
		for (int made = 0; made < expected.Length; made++) {
			human.exchangesMade = made;
			view.checkForExchange (same, false);
			Assert.True (view.ExchangeButton.interactable);
			Assert.Equal (expected [made], view.exchangeAmount);
		}
		// One card of each type is a valid set. Two of a type plus another type, or only two
		// cards, leave the button disabled.
		view.checkForExchange (new List<Card> { Of (CardType.SHIP), Of (CardType.CANNON), Of (CardType.BALOON) }, false);
		Assert.True (view.ExchangeButton.interactable);
		view.checkForExchange (new List<Card> { Of (CardType.SHIP), Of (CardType.SHIP, 1), Of (CardType.CANNON) }, false);
		Assert.False (view.ExchangeButton.interactable);
		view.checkForExchange (new List<Card> { Of (CardType.SHIP), Of (CardType.SHIP, 1) }, false);
		Assert.False (view.ExchangeButton.interactable);
	}

	[Fact]
	public void ObjectivesAreMetByTheirContinentsOrByDestroyingTheirColour ()
	{
		Game game = OfflineTests.NewGame ("call SecretObjectives/GameTypeSelector.SetType", "call Player3/OptionsPlayerCell.click");
		Player human = OfflineTests.Human (game);
		Player[] others = game.Players.Where (p => p != human).ToArray ();
		void Give (IEnumerable<Nation> nations, Player to = null)
		{
			foreach (Nation n in nations.ToList ()) {
				n.Owner.NationsOwned.Remove (n);
				n.Owner = to ?? human;
				n.Owner.NationsOwned.Add (n);
			}
		}
		Continent Of (contName name) => game.map.getContinentByContName (name);
		// Objective 1: all Africa, 5 of North America, 4 of Europe.
		Give (Of (contName.AFRICA).nations);
		Give (Of (contName.AMENORTE).nations.Take (5));
		// Europe goes wholly to another player and then three nations come back. That leaves the
		// human one short of the four the objective asks for, until the next step gives one more.
		Give (Of (contName.EUROPA).nations, others [0]);
		Give (Of (contName.EUROPA).nations.Take (3));
		Assert.False (ObjectiveManager.checkObjectiveAchieved (human, ObjectiveId.OBJECTIVE1, game));
		Give (Of (contName.EUROPA).nations.Skip (3).Take (1));
		Assert.True (ObjectiveManager.checkObjectiveAchieved (human, ObjectiveId.OBJECTIVE1, game));

		// Destroying a colour counts only for its killer.
		Player target = others [0];
		// Destroy objectives are numbered 10 plus the target's colorId.
		int destroy = 10 + target.colorId;
		target.SetPlayerLost (LostReason.LOST_REASON_KILLED, false);
		// The target counts as killed, but the objective holds only once killer is set to the
		// human.
		target.killer = others [1];
		Assert.False (ObjectiveManager.checkObjectiveAchieved (human, destroy, game));
		target.killer = human;
		Assert.True (ObjectiveManager.checkObjectiveAchieved (human, destroy, game));
	}

	[Fact]
	public void NormalRoundReinforcementsAreHalfTheNationsButNeverBelowTheMinimum ()
	{
		Game game = OfflineTests.NewGame ();
		Player human = OfflineTests.Human (game);
		// The round type and attack flag are set so StartTurn runs as the start of a normal
		// round's turn.
		game.RoundType = RoundType.NORMAL_ROUND;
		game.isAttackTurn = false;
		// Each case replaces the human's nations before StartTurn. Reinforcements are half the
		// count with integer division: 25 gives 12 and 31 gives 15. Four nations would give 2, so
		// the map minimum applies instead.
		foreach ((int nations, int expected) in new[] { (4, game.map.minRoundReinforcementCount), (25, 12), (31, 15) }) {
			var owned = game.map.nations.Take (nations).ToList ();
			human.NationsOwned.Clear ();
			human.NationsOwned.AddRange (owned);
			human.StartTurn ();
			Assert.Equal (expected, human.Reinforcements);
		}
	}
}
