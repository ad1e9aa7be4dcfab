/*
 * Plays offline matches through the menu and game UI by command, reaching into Game, Player and
 * Nation state to set up positions and check results. Options and NewGame seed Unity's random
 * generator with 7 before the menu loads, so whatever draws from it repeats between runs. NewGame
 * then runs the engine until the human's first reinforcement turn. PlayUntil, Front and
 * HoldingTwoContinents advance turns by ending phases and then rewrite ownership or troop counts
 * directly. The checks that follow therefore need only a few rolls to reach a conquest, an
 * elimination or a continent bonus.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Offline games from the menu through the GameOptions and Map scene builders.</summary>
public class OfflineTests
{
	/// <summary>Menu, Play, PlayOffline: the options screen (seat 1 human, seat 2 CPU), then the given commands.</summary>
	internal static OfflineGameOptionsViewController Options (params string[] commands)
	{
		Play.Start ();
		// Seeded before the menu and the game are built, so anything drawn from UnityEngine.Random
		// in setting up or playing the game comes out the same in each run.
		UnityEngine.Random.InitState (7);
		Play.Run ("call LoadMainMenuAfterSplash.load", "call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline");
		// These commands act on the options screen before any caller starts the game, for example
		// switching the game type or seating a third player.
		Play.Run (commands);
		return Object.FindObjectOfType<OfflineGameOptionsViewController> ();
	}

	/// <summary>A new game started from the options screen, run until the human's first reinforcement turn.</summary>
	internal static Game NewGame (params string[] commands)
	{
		Options (commands);
		Play.Run ("call OfflineGameOptionsViewController.StartGame");
		Game game = Game.Instance;
		// Both conditions are needed because CPU turns can run before the human's. Up to 120 s of
		// engine time are allowed.
		Assert.True (EngineLoop.RunUntil (() => Human (game).phase == PlayerPhase.REINFORCEMENTS && game.GetActivePlayer () == Human (game), 120f));
		return game;
	}

	/// <summary>
	/// The first player of human type; the games in these tests seat a single human.
	/// </summary>
	internal static Player Human (Game game) => game.Players.First (p => p.playerType == PlayerType.HUMAN_PLAYER_TYPE);

	internal static GameViewController Gvc => GameViewController.Instance;

	[Fact]
	public void OptionsSeatsCycleAndStartNeedsEnoughSeatsAndAHuman ()
	{
		// Back leaves the options for the menu, and reopening them below starts from the default
		// seats.
		Options ("call OfflineGameOptionsViewController.Back");
		Assert.NotNull (Object.FindObjectOfType<MainMenuViewController> ());
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline");
		var options = Object.FindObjectOfType<OfflineGameOptionsViewController> ();
		OptionsPlayerCell[] seats = options.players;
		Assert.True (seats [0].human);
		Assert.True (seats [1].cpu);
		Assert.True (options.StartButton.interactable);

		// Seat 3: open -> CPU (a human is already seated, no premium) -> open.
		Play.Run ("call Player3/OptionsPlayerCell.click");
		Assert.True (seats [2].cpu);
		Assert.Equal (Localization.Instance.Localize ("BotName2"), seats [2].playerName.text);
		// A second click on the same seat opens it again.
		Play.Run ("call Player3/OptionsPlayerCell.click");
		Assert.False (seats [2].cpu || seats [2].human);
		// The human seat turns CPU: no human, Start disabled.
		Play.Run ("call Player1/OptionsPlayerCell.click");
		Assert.True (seats [0].cpu);
		Assert.False (options.StartButton.interactable);
		// Two more clicks bring the first seat back round to human, and its name is then typed in.
		Play.Run ("call Player1/OptionsPlayerCell.click", "call Player1/OptionsPlayerCell.click");
		Assert.True (seats [0].human);
		Play.Run ("type Player1/OptionsPlayerCell.playerName Ana");

		// Secret objectives need three seats.
		Play.Run ("call SecretObjectives/GameTypeSelector.SetType");
		Assert.False (options.StartButton.interactable);
		Assert.True (options.includeDestructionObjetivesToggle.interactable);
		Play.Run ("call Player3/OptionsPlayerCell.click");
		// A third seated player is what enables Start for secret objectives.
		Assert.True (options.StartButton.interactable);

		// Seats 4 to 6, turn type and rotation are locked without premium: the upsell shows.
		Play.Run ("call Player4/OptionsPlayerCell.click");
		Assert.False (seats [3].cpu || seats [3].human);
		TurnType turn = options.turnType;
		Play.Run ("call OfflineGameOptionsViewController.OnChangeTurnTypeClick");
		// The turn type stays as it was, and the upsell shows instead of a change.
		Assert.Equal (turn, options.turnType);
		Assert.True (Object.FindObjectOfType<UpsellingController> ().upselling.activeSelf);

		Play.Run ("call OfflineGameOptionsViewController.StartGame");
		Game game = Game.Instance;
		Assert.NotNull (game);
		Assert.Equal (GameType.OBJECTIVE_GAME_TYPE, game.GameType);
		// Both lists are sorted because the game's player order need not match the seat order.
		Assert.Equal (new[] { "Ana", seats [1].playerName.text, seats [2].playerName.text }.OrderBy (n => n), game.Players.Select (p => p.playerName).OrderBy (n => n));
		// Both CPU seats get the hard CPU controller.
		Assert.Equal (2, game.Players.Count (p => p.GetComponent<HardCPUPlayerController> () != null));
		// Each player has an objective and a share of the nations; the objective banner shows.
		Assert.All (game.Players, p => Assert.True (p.objectiveId > 0 && p.NationsOwned.Count >= 16));
		Assert.True (Gvc.SecretObjectiveBanner.activeSelf);
		// The deck holds 50 cards.
		Assert.Equal (50, game.cardsList.Count);
	}

	[Fact]
	public void ReinforcementTapsOwnNationPlusMinusHoldAndEndPhasePlacesTroops ()
	{
		Game game = NewGame ();
		Player human = Human (game);
		Assert.Equal (2, game.Players.Count);
		// With two players the human has 5 troops to place in the first round.
		Assert.Equal (5, human.Reinforcements);
		Nation own = human.NationsOwned [0];
		Nation enemy = game.map.nations.First (n => n.Owner != human);

		// Tapping an enemy nation leaves the plus button disabled.
		Play.Run ("tap " + enemy.nationId);
		Assert.False (Gvc.Plus.interactable);
		Play.Run ("tap " + own.nationId, "call GameViewController.AddTroop", "call GameViewController.AddTroop", "call GameViewController.SubtractTroop");
		// The nation's label shows its troops plus those pending. It starts at 1, and plus, plus,
		// minus leave 1 pending, so it reads 2 while 4 of the 5 remain available.
		Assert.Equal ("2", Gvc.currentPlayerSelectedNationTroopsToAdd.text);
		Assert.Equal ("4", Gvc.AvailableUnits.text);
		// Holding + adds five troops a second, after a second, until none are left.
		Play.Run ("call GameViewController.OnPointerOnPlus true", "wait 1", "call GameViewController.OnPointerOnPlus false");
		// Holding plus for a second adds the remaining 4 pending troops. They are not placed yet,
		// so the nation still has 1 troop while its label reads 1 + 5 = 6.
		Assert.Equal (0, human.Reinforcements);
		Assert.Equal (1, own.Troops);
		Assert.Equal ("6", own.GetComponentInChildren<TextMesh> ().text);

		Play.Run ("call GameViewController.EndPhase");
		// Ending the phase places the pending troops: 1 + 5 = 6. The turn then passes to the CPU.
		Assert.Equal (6, own.Troops);
		Assert.NotEqual (human, game.GetActivePlayer ());
	}

	/// <summary>Ends the human's phases (and lets the CPU play) until the human is in the given phase.</summary>
	internal static Player PlayUntil (Game game, PlayerPhase phase)
	{
		Player human = Human (game);
		for (int i = 0; i < 12; i++) {
			// Waits until the game is finished, or the human is active with an empty action queue
			// and a phase other than NOTHING, which is when input is taken.
			Assert.True (EngineLoop.RunUntil (() => game.Finished || game.GetActivePlayer () == human && human.ActionQueue.Count == 0 && human.phase != PlayerPhase.NOTHING, 120f));
			if (human.phase == phase)
				return human;
			// When the attack popup is showing, its EndAttackAnyway button ends the phase instead
			// of EndPhase.
			Play.Run (Gvc.ataquePopUp.activeSelf ? "press EndAttackAnyway" : "call GameViewController.EndPhase");
		}
		// Reached only if 12 phase ends never bring the human to the wanted phase.
		throw new Xunit.Sdk.XunitException ("never reached " + phase);
	}

	/// <summary>An own nation with this many troops next to an enemy nation with one troop.</summary>
	internal static (Nation, Nation) Front (Player human, int troops)
	{
		// The first owned nation that borders an enemy, and the first enemy neighbour of it. Troop
		// counts are written directly so one won roll conquers.
		Nation from = human.NationsOwned.First (n => n.HasEnemyConnection ());
		Nation to = from.connections.First (n => n.Owner != human);
		from.Troops = troops;
		to.Troops = 1;
		return (from, to);
	}

	[Fact]
	public void AttackRollsShownDiceAndConquersThenMovesTroopsIn ()
	{
		Game game = NewGame ();
		Player human = PlayUntil (game, PlayerPhase.ATTACK);
		(Nation from, Nation to) = Front (human, 20);
		Player defender = to.Owner;
		int lost = human.NumberOfTroopsLostInGame, defenderLost = defender.NumberOfNationsLostInGame;

		// The first tap picks the attacking nation and the second the target.
		Play.Run ("tap " + from.nationId, "tap " + to.nationId);
		Assert.True (Gvc.attackButton.gameObject.activeInHierarchy);
		Assert.Equal ("20", Gvc.AttackFromCountryTroops.text);
		// The selection stays after a roll: Attack again until the nation falls.
		for (int i = 0; i < 8 && to.Owner != human; i++) {
			// Commands.Run and short engine runs are used instead of Play.Run so the dice view can
			// be checked half a second into each roll.
			Commands.Run ("call GameViewController.doAction");
			EngineLoop.RunFor (0.5f);
			Assert.True (Gvc.diceDeckViewController.gameObject.activeSelf);
			// 20 troops allow the full three attacking dice.
			Assert.Equal (3, Gvc.diceDeckViewController.attackingDiceContainer.transform.childCount);
			EngineLoop.RunFor (2f);
		}
		Assert.Equal (human, to.Owner);
		Assert.Contains (to, human.NationsOwned);
		Assert.DoesNotContain (to, defender.NationsOwned);
		// A conquered nation receives one troop.
		Assert.Equal (1, to.Troops);
		Assert.Equal (1, human.NumberOfConqueredNationsInTurn);
		Assert.Equal (defenderLost + 1, defender.NumberOfNationsLostInGame);
		// The attacker started with 20 and sends 1 into the conquest, minus what it lost in the
		// rolls. Losing 2 in the rolls leaves 17.
		Assert.Equal (20 - 1 - (human.NumberOfTroopsLostInGame - lost), from.Troops);
		Assert.True (Gvc.imageConquistedCountryBanner.activeSelf);
		Assert.Equal (Localization.Instance.Localize (to.continent.localizationKey), Gvc.textConquistedCountryBanner.text);
		Assert.NotNull (Object.FindObjectOfType<Explosion> ());

		// Up to two more troops move in, then the attack tool is back.
		Assert.IsType<MoveTroopTool> (Gvc.playerTool);
		int left = from.Troops;
		Play.Run ("tap " + to.nationId, "call GameViewController.AddTroop", "call GameViewController.AddTroop", "call GameViewController.Ok");
		// Two more troops move in, so the conquered nation goes from 1 to 3 and the attacker loses
		// 2.
		Assert.Equal (3, to.Troops);
		Assert.Equal (left - 2, from.Troops);
		Assert.IsType<AttackNationTool> (Gvc.playerTool);
	}

	[Fact]
	public void FortifyMovesBetweenOwnNeighboursThenTheTurnsCardGivesItsNationThreeTroops ()
	{
		Game game = NewGame ();
		Player human = PlayUntil (game, PlayerPhase.FORTIFY);
		Assert.False (Gvc.ataquePopUp.activeSelf);
		Nation from = human.NationsOwned.First (n => n.HasFriendlyConnection ());
		Nation to = from.connections.First (n => n.Owner == human);
		// Moving 2 of the 5 troops leaves 3 behind.
		from.Troops = 5;
		int before = to.Troops;
		Play.Run ("tap " + from.nationId, "tap " + to.nationId, "call GameViewController.AddTroop", "call GameViewController.AddTroop");
		Play.Run ("call GameViewController.Ok");
		Assert.Equal (3, from.Troops);
		Assert.Equal (before + 2, to.Troops);

		// As after a conquest: the next card of the deck, of a nation the human owns, is drawn.
		human.NumberOfConqueredNationsInTurn = 1;
		// Finds the first card from the current index on whose nation the human owns. The swap
		// puts that card at the current index, so it is the one drawn.
		int own = game.cardsList.FindIndex (game.currentCardIndex, c => c.Nation.Owner == human);
		(game.cardsList [own], game.cardsList [game.currentCardIndex]) = (game.cardsList [game.currentCardIndex], game.cardsList [own]);
		Card card = game.cardsList [game.currentCardIndex];
		int troops = card.Nation.Troops;
		Play.Run ("call GameViewController.EndPhase");
		Assert.Equal (new[] { card }, human.Cards);
		Assert.True (card.HeldByPlayer);
		var single = Play.Find<SingleCardViewController> ();
		Assert.True (single.singleCardPanel.activeSelf);
		Assert.Equal (Localization.Instance.Localize (card.Nation.localizationKey).ToUpper (), single.NationName.text);
		Play.Run ("call SingleCardViewController.Close");
		Assert.False (single.singleCardPanel.activeSelf);
		// Drawing a card of a nation the player owns adds 3 troops there and marks the card used.
		Assert.Equal (troops + 3, card.Nation.Troops);
		Assert.True (card.AlreadyUsed);
		Play.Run ("wait 1");
		Assert.NotEqual (human, game.GetActivePlayer ());
	}

	/// <summary>
	/// The order matches the game-over stats fields compared against it: nations won, nations lost,
	/// troops killed, troops lost.
	/// </summary>
	static string[] Stats (Player p) => new[] { p.NumberOfConqueredNationsInGame, p.NumberOfNationsLostInGame, p.NumberOfTroopsKilledInGame, p.NumberOfTroopsLostInGame }.Select (n => n.ToString ()).ToArray ();

	static string Snapshot (Game game)
	{
		// Records every nation's owner and troops, each player's type, colour, objective, phase,
		// reinforcements and cards, and the turn, round and deck position. Any difference after
		// resuming shows up as an unequal string.
		return string.Join ("|", game.map.nations.Select (n => n.Owner.playerName + ":" + n.Troops))
			+ "|" + string.Join ("|", game.Players.Select (p => p.playerName + "," + p.playerType + "," + p.colorId + "," + p.objectiveId + "," + p.phase + "," + p.Reinforcements + ","
				+ string.Join (";", p.Cards.Select (c => c.Nation.nationId + "" + c.CardType))))
			+ "|" + game.GetActivePlayer ().playerName + "|" + game.RoundNumber + "|" + game.RoundType + "|" + game.GameType + "|" + game.currentCardIndex;
	}

	[Fact]
	public void QuitSavingFromTheMenuIsResumedByPlayOfflineAndQuittingWithoutSavingDeletesIt ()
	{
		Game game = NewGame ("call SecretObjectives/GameTypeSelector.SetType", "call Player3/OptionsPlayerCell.click");
		Player human = PlayUntil (game, PlayerPhase.ATTACK);
		// A card in hand makes the save and resume also cover held cards.
		Card card = game.cardsList.First (c => !c.HeldByPlayer);
		card.HeldByPlayer = true;
		human.Cards.Add (card);
		string before = Snapshot (game);

		// Escape opens the in-game menu on its exit panel; Quit asks whether to save.
		Play.Run ("key Escape");
		Assert.True (Gvc.ExitPanel.activeInHierarchy);
		Play.Run ("call GameViewController.Quit");
		Assert.True (Gvc.ExitSavePanel.activeInHierarchy);
		Play.Run ("call GameViewController.QuitSaving");
		string save = Path.Combine (Application.persistentDataPath, "tegsavegame.teg");
		Assert.True (File.Exists (save));
		Assert.NotNull (Object.FindObjectOfType<MainMenuViewController> ());

		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline");
		game = Game.Instance;
		Assert.NotNull (game);
		Assert.Equal (before, Snapshot (game));
		// Resumed CPU players get their hard CPU controller back.
		Assert.All (game.Players.Where (p => p.playerType == PlayerType.CPU_PLAYER_TYPE), p => Assert.NotNull (p.GetComponent<HardCPUPlayerController> ()));
		Assert.IsType<AttackNationTool> (Gvc.playerTool);

		Play.Run ("key Escape", "call GameViewController.Quit", "call GameViewController.QuitWithoutSaving");
		// Quitting without saving removes the save file, so the next Play Offline has nothing to
		// resume.
		Assert.False (File.Exists (save));
		Assert.NotNull (Object.FindObjectOfType<MainMenuViewController> ());
	}

	[Fact]
	public void ThreeCardsOfOneTypeAreExchangedForFourTroopsInTheReinforcementPhase ()
	{
		Game game = NewGame ();
		Player human = Human (game);
		// Three cannon cards are one set of a single type.
		Card[] three = game.cardsList.Where (c => c.CardType == CardType.CANNON).Take (3).ToArray ();
		foreach (Card c in three) {
			c.HeldByPlayer = true;
			human.Cards.Add (c);
		}
		int reinforcements = human.Reinforcements;

		Play.Run ("call GameViewController.ShowCards");
		var cards = Play.Find<CardsViewController> ();
		Assert.True (cards.cardsPanel.activeSelf);
		UI_Card[] shown = cards.cardsContainer.GetComponentsInChildren<UI_Card> ();
		Assert.Equal (three.Select (c => Localization.Instance.Localize (c.Nation.localizationKey).ToUpper ()), shown.Select (u => u.countryName.text));
		// Only two of the three cards are selected here, and two are not enough to exchange.
		Play.Run ("press UI_Card(Clone)#1", "press UI_Card(Clone)#3");
		Assert.False (cards.ExchangeButton.interactable);
		Play.Run ("press UI_Card(Clone)#2");
		Assert.True (cards.ExchangeButton.interactable);
		Play.Run ("call CardsViewController.UseCard");
		Assert.False (cards.cardsPanel.activeSelf);
		// The first exchange gives 4 troops.
		Assert.Equal (reinforcements + 4, human.Reinforcements);
		Assert.Empty (human.Cards);
		Assert.All (three, c => Assert.False (c.HeldByPlayer));
		Assert.Equal (1, human.exchangesMade);
		Assert.Equal ((reinforcements + 4).ToString (), Gvc.AvailableUnits.text);
	}

	[Fact]
	public void TakingTheLastEnemyNationEliminatesItAndShowsTheGameOverStats ()
	{
		Game game = NewGame ();
		Player human = PlayUntil (game, PlayerPhase.ATTACK);
		Player cpu = game.Players.First (p => p != human);
		(Nation from, Nation to) = Front (human, 30);
		// Every CPU nation but the target goes to the human, so taking the target leaves the CPU
		// with none.
		foreach (Nation n in game.map.nations.Where (n => n != to && n.Owner == cpu)) {
			n.Owner = human;
			cpu.NationsOwned.Remove (n);
			human.NationsOwned.Add (n);
		}
		// Dice display turned off for the rolls below.
		PlayerPrefs.SetInt ("showDice", 0);
		// One recorded achievement, so the game-over panel lists exactly one entry.
		human.achievementsThisGame.Add (1);
		Play.Run ("tap " + from.nationId, "tap " + to.nationId);
		// At most 10 attacks; 30 troops against 1 leave ample margin.
		for (int i = 0; i < 10 && !game.Finished; i++)
			Play.Run ("call GameViewController.doAction");

		Assert.True (game.Finished);
		Assert.True (cpu.Lost);
		Assert.Equal (human, game.winner);
		Assert.Equal (cpu, game.lastPlayerThatLost);
		// The phone pausing the app now leaves no save of the finished match to resume.
		EngineLoop.ApplicationPause (true);
		Assert.False (File.Exists (Path.Combine (Application.persistentDataPath, "tegsavegame.teg")));
		var alert = Play.Find<AlertViewController> ();
		Assert.Equal (Localization.Instance.Localize ("EnemiesDefeated"), alert.label.text);
		Play.Run ("call AlertViewController.Close");
		var over = Play.Find<GameOverViewController> ();
		Assert.True (over.gameObject.activeInHierarchy);
		GameOverCell[] cells = over.Content.GetComponentsInChildren<GameOverCell> ();
		// The cells list the winner first, then the eliminated CPU.
		Assert.Equal (new[] { human.playerName, cpu.playerName }, cells.Select (c => c.playerNameLabel.text));
		Play.Run ("call GameOverAchievementPanel.Init");
		var earned = Play.Find<GameOverAchievementPanel> ();
		Assert.Equal (human.achievementsThisGame.Count, earned.container.transform.childCount);
		Assert.Equal (AchievementManager.Instance.getAchievementName (1), earned.container.GetComponentInChildren<AchievementDescription> ().achievementName.text);
		Play.Run ("press GameOverCell(Clone)#1");
		Assert.True (over.oas.gameObject.activeInHierarchy);
		Assert.Equal (human.NumberOfConqueredNationsInGame.ToString (), over.oas.NationsWon.text);
		Assert.Equal (human.NumberOfTroopsKilledInGame.ToString (), over.oas.TroopsKilled.text);
		Play.Run ("press CloseObjectiveAndStats", "press GameOverCell(Clone)#2");
		// The second cell shows the CPU's stats. They must differ from the human's, so the panel
		// really changed with the cell.
		Assert.Equal (Stats (cpu), new[] { over.oas.NationsWon.text, over.oas.NationsLost.text, over.oas.TroopsKilled.text, over.oas.TroopsLost.text });
		Assert.NotEqual (Stats (human), Stats (cpu));

		// Continue goes back to the menu.
		Play.Run ("call GameOverViewController.Close false");
		Assert.NotNull (Object.FindObjectOfType<MainMenuViewController> ());
	}

	[Fact]
	public void PlayersWithEqualTroopTotalsShareTheirGameOverPosition ()
	{
		Game game = NewGame ("call Player3/OptionsPlayerCell.click");
		Player human = PlayUntil (game, PlayerPhase.ATTACK);
		// Each CPU keeps one nation, apart from the other's; the human takes both.
		Player[] cpus = game.Players.Where (p => p != human).ToArray ();
		Nation first = cpus [0].NationsOwned [0];
		// A nation of the other CPU that does not border the first one.
		Nation second = cpus [1].NationsOwned.First (n => !n.connections.Contains (first));
		foreach (Nation n in game.map.nations.Where (n => n.Owner != human && n != first && n != second)) {
			n.Owner.NationsOwned.Remove (n);
			n.Owner = human;
			human.NationsOwned.Add (n);
		}
		PlayerPrefs.SetInt ("showDice", 0);
		foreach (Nation to in new[] { first, second }) {
			Nation from = to.connections.First (n => n.Owner == human);
			from.Troops = 30;
			to.Troops = 1;
			Play.Run ("tap " + from.nationId, "tap " + to.nationId);
			for (int i = 0; i < 10 && to.Owner != human; i++)
				Play.Run ("call GameViewController.doAction");
			// Ok ends the move-in after each conquest so the next nation can be selected.
			Play.Run ("call GameViewController.Ok");
		}
		Assert.True (game.Finished);

		// Both CPUs end with no troops: they share the second place.
		Play.Run ("call AlertViewController.Close");
		GameOverCell[] cells = Play.Find<GameOverViewController> ().Content.GetComponentsInChildren<GameOverCell> ();
		// Both eliminated CPUs have 0 troops, so they share position 2 and no 3 is shown.
		Assert.Equal (new[] { "1", "2", "2" }, cells.Select (c => c.position.text));
	}

	[Fact]
	public void CpuPlayersPlayWholeTurnsAsRoundsGoFromReinforcementsToAttacks ()
	{
		Game game = NewGame ("call Player3/OptionsPlayerCell.click");
		Player human = Human (game);
		Player[] cpus = game.Players.Where (p => p != human).ToArray ();
		var rounds = new System.Collections.Generic.List<string> ();
		for (int turn = 0; turn < 4; turn++) {
			// The same readiness wait as PlayUntil's, taken once per human turn.
			Assert.True (EngineLoop.RunUntil (() => game.GetActivePlayer () == human && human.ActionQueue.Count == 0 && human.phase != PlayerPhase.NOTHING, 120f));
			rounds.Add (game.RoundType + " " + game.RoundNumber + " " + human.phase);
			Assert.True (Gvc.turnChange.panel.activeSelf);
			Assert.Equal (human.playerName, Gvc.turnChange.playerName.text);
			if (turn == 1)
				// Every CPU placed its 5 troops of the first round (and its 3 of the second if before the human).
				Assert.All (cpus, p => Assert.Contains (p.GetTotalNumberOfTroops () - p.NationsOwned.Count, new[] { 5, 8 }));
			while (game.GetActivePlayer () == human && !game.Finished)
				Play.Run ("call GameViewController.EndPhase");
		}
		Assert.Equal (new[] { "FIRST_REINFORCEMENTS_ROUND 0 REINFORCEMENTS", "SECOND_REINFORCEMENTS_ROUND 0 REINFORCEMENTS",
			"FIRST_ATTACK_ROUND 1 ATTACK", "NORMAL_ROUND 2 REINFORCEMENTS" }, rounds);
		// The CPU players attacked in the first attack round, and the human gets half his nations.
		Assert.True (cpus.Sum (p => p.NumberOfConqueredNationsInGame) > 0);
		// Half the owned nations, rounded down, with a floor from the map: 25 nations give 12
		// unless the map's minimum is higher.
		Assert.Equal (System.Math.Max (human.NationsOwned.Count / 2, game.map.minRoundReinforcementCount), human.Reinforcements);
		Assert.Equal (1, Gvc.SlideBannerContainer.transform.childCount);
	}

	[Fact]
	public void AcceptOnTheRulesListReturnsToTheMenuList ()
	{
		NewGame ();
		var menu = Play.Find<InGameMenuViewController> ();
		Play.Run ("key Escape", "press BackToMenu", "press Rules", "press Cards", "press RulesPanel/Back", "press RulesPanel/Accept");
		Assert.True (menu.menuPanel.activeSelf);
		// Accept from the rules list goes straight back to the menu panel and hides the rules.
		Assert.False (Play.Find<Rules> ().gameObject.activeSelf);
	}

	[Fact]
	public void TheTutorialOpensAgainOnItsFirstPageWhosePreviousClosesIt ()
	{
		NewGame ();
		Play.Run ("key Escape", "press BackToMenu", "press Tutorial");
		var tutorial = Play.Find<Tutorial> ();
		// Closed after turning a page.
		Play.Run ("press TutorialPage1/Next", "press CloseTutorial", "key Escape", "press BackToMenu", "press Tutorial", "press TutorialPage1/Previous");
		Assert.False (tutorial.gameObject.activeSelf);
		// Read to the end.
		Play.Run ("key Escape", "press BackToMenu", "press Tutorial");
		// Pressing Next on every page, including the last, closes the tutorial.
		for (int page = 1; page <= tutorial.TutorialsPanels.Length; page++)
			Play.Run ("press TutorialPage" + page + "/Next");
		Assert.False (tutorial.gameObject.activeSelf);
		Play.Run ("key Escape", "press BackToMenu", "press Tutorial");
		// Reopened after being read through, it starts on page 1, and Previous there closes it.
		Assert.True (GameObject.Find ("TutorialPage1").activeInHierarchy);
		Play.Run ("press TutorialPage1/Previous");
		Assert.False (tutorial.gameObject.activeSelf);
	}

	[Fact]
	public void InGameMenuOpensClosesAndItsSettingsChangeDiceLayoutNamesRulesAndVolumes ()
	{
		Game game = NewGame ();
		Player human = Human (game);
		var menu = Play.Find<InGameMenuViewController> ();
		Play.Run ("key Escape");
		Assert.True (menu.gameObject.activeSelf);
		Play.Run ("call InGameMenuViewController.BackToMenu");
		Assert.True (menu.menuPanel.activeSelf);
		Play.Run ("press MenuPanel/Resume");
		Assert.False (menu.gameObject.activeSelf);

		Play.Run ("key Escape", "call InGameMenuViewController.BackToMenu");
		Play.Run ("press MenuPanel/Options");
		// The toggle and sliders are set directly. The check is that their changes reach the
		// preferences and the audio manager at once.
		Gvc.showDiceToggle.isOn = false;
		Assert.Equal (0, PlayerPrefs.GetInt ("showDice"));
		var volume = Play.Find<VolumeManager> ();
		volume.BgSlider.value = 0.25f;
		volume.EffectsSlider.value = 0.5f;
		Assert.Equal (0.25f, AudioManager.instance.bgmVolume);
		Assert.Equal (0.5f, PlayerPrefs.GetFloat ("EffectsVolume"));
		// The old layout takes over the placing panel.
		var gui = Play.Find<GUIController> ();
		Gvc.showNewGUIToggle.isOn = false;
		// With the new layout off, the game view's placing panel is the old layout's object
		// itself.
		Assert.Same (gui.incorporacionOld, Gvc.incorporacion);
		Play.Run ("press OptionsPanel/BackFromOptions");
		Play.Run ("press MenuPanel/Rules");
		Play.Run ("press Main/Cards");
		Assert.True (GameObject.Find ("RulesCards").activeInHierarchy);
		Play.Run ("press RulesPanel/Back");
		Assert.True (GameObject.Find ("Main").activeInHierarchy);
		Play.Run ("call InGameMenuViewController.BackToMenu");
		Play.Run ("press MenuPanel/Tutorial");
		Play.Run ("press TutorialPage1/Next");
		Assert.True (GameObject.Find ("TutorialPage2").activeInHierarchy);
		Play.Run ("press Tutorial/CloseTutorial");
		Play.Run ("call InGameMenuViewController.Close");
		Assert.False (menu.gameObject.activeSelf);

		// Placing on the old layout, with the nation named from the localization table; the country names layer.
		Nation own = human.NationsOwned.First ();
		Play.Run ("tap " + own.nationId, "call GameViewController.AddTroop");
		Assert.True (gui.incorporacionOld.activeSelf);
		// The placing example again on the old layout: one troop added from 5 leaves 4.
		Assert.Equal ("4", gui.AvailableUnitsOld.text);
		Assert.Equal (Localization.Instance.Localize (own.localizationKey), gui.AddToCountryOld.text);
		Assert.Equal ("Gran Bretaña", Localization.Instance.Localize ("GreatBritain"));
		Play.Run ("call GameViewController.ShowCountryNames");
		Assert.True (Gvc.countryNames.activeSelf);
	}

	/// <summary>Plays to the human's second reinforcement phase and hands him the two smallest continents whole.</summary>
	static Player HoldingTwoContinents (Game game)
	{
		Player human = PlayUntil (game, PlayerPhase.ATTACK);
		// From the attack phase, phases are ended until the turn passes, and play then goes on to
		// the human's next reinforcements.
		while (game.GetActivePlayer () == human)
			Play.Run ("call GameViewController.EndPhase");
		human = PlayUntil (game, PlayerPhase.REINFORCEMENTS);
		// The two continents with the fewest nations. Every nation in them not already the human's
		// is moved over.
		foreach (Nation n in game.map.continents.OrderBy (c => c.nations.Count).Take (2).SelectMany (c => c.nations).Where (n => n.Owner != human)) {
			n.Owner.NationsOwned.Remove (n);
			n.Owner = human;
			human.NationsOwned.Add (n);
		}
		return human;
	}

	[Fact]
	public void ContinentBonusIsPlacedOnEachOwnedContinentInTurn ()
	{
		Game game = NewGame ();
		Player human = HoldingTwoContinents (game);
		System.Collections.Generic.List<Continent> owned = human.GetOwnedContinents ();
		Play.Run ("call GameViewController.EndPhase");
		// Ending reinforcements while holding whole continents leads to the continent bonus phase.
		Assert.Equal (PlayerPhase.CONTINENT_REINFORCEMENTS, human.phase);
		foreach (Continent continent in owned) {
			// Each continent's bonus is placed on its own, and the available troops equal that
			// continent's value.
			Assert.Equal (continent.value, human.Reinforcements);
			Nation target = continent.nations [0];
			int troops = target.Troops;
			Nation outside = human.NationsOwned.First (n => n.continent != continent);
			Play.Run ("tap " + outside.nationId);
			// Tapping a nation outside the continent shows the regroup popup instead of selecting
			// it.
			Assert.True (Gvc.reagrupePopUp.activeSelf);
			Play.Run ("tap " + target.nationId);
			for (int i = 0; i < continent.value; i++)
				Play.Run ("call GameViewController.AddTroop");
			// The label shows current troops plus those added, so a continent worth 2 on a 3-troop
			// nation reads 5.
			Assert.Equal (troops + continent.value, int.Parse (target.GetComponentInChildren<TextMesh> ().text));
			// Ok moves on to the next continent; on the last one the status button ends the phase.
			bool last = continent == owned [owned.Count - 1];
			Assert.Equal (!last, Gvc.okButton.activeSelf);
			Assert.Equal (last, Gvc.StatusButton.gameObject.activeSelf);
			Play.Run (last ? "call GameViewController.EndPhase" : "call GameViewController.Ok");
		}
		// Free play is locked to full turns, as the options' selector shows: the attack follows.
		Assert.Equal (TurnType.DIGITAL_TURN_TYPE, game.TurnType);
		Assert.Equal (PlayerPhase.ATTACK, human.phase);
		// Each bonus was placed on the continent's first nation, which now has more troops than
		// the continent's value.
		Assert.All (owned, c => Assert.True (c.nations [0].Troops > c.value));
	}

	[Fact]
	public void ContinentBonusPlacedQuicklyLightsTheNextContinentAndDimsTheRest ()
	{
		Game game = NewGame ();
		Player human = HoldingTwoContinents (game);
		System.Collections.Generic.List<Continent> owned = human.GetOwnedContinents ();
		// The first continent's bonus placed and Ok pressed within a second, while the map still dims.
		var quick = new[] { "call GameViewController.EndPhase", "tap " + owned [0].nations [0].nationId }
			.Concat (Enumerable.Repeat ("call GameViewController.AddTroop", owned [0].value)).Append ("call GameViewController.Ok");
		// Each command is followed by only 0.1 s of engine time, so Ok comes within about a
		// second.
		foreach (string command in quick) {
			Commands.Run (command);
			EngineLoop.RunFor (0.1f);
		}
		// Four seconds let the map's colours settle before they are checked.
		Play.Run ("wait 4");
		Assert.Equal (PlayerPhase.CONTINENT_REINFORCEMENTS, human.phase);
		// The second continent's nations are lit in the human's colour. Every other nation shows
		// its owner's darkened colour.
		Assert.All (game.map.nations, n => Assert.Equal (n.continent == owned [1] ? ColorManager.getColor (human.colorId) : ColorManager.GetDarkenColor (n.Owner.colorId),
			n.GetComponent<SpriteRenderer> ().color));
	}
}
