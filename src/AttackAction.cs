using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One roll of an attack. The attacker rolls one die per troop beyond the one that stays, up to
/// 3; the defender one per troop, up to 3. Both sets are sorted high to low and compared pairwise:
/// the higher die wins and the defender wins ties, each lost pair costing one troop. A defender
/// left with no troops is conquered and one attacking troop moves in.
/// The dice are rolled when the action is made, so the outcome can be sent before it runs:
/// "AttackingNationId", "DefendingNationId", "AttackingLosses", "DefendingLosses",
/// "AttackingDice", "DefendingDice".
/// </summary>
public class AttackAction : PlayerAction
{
	// How long the dice are shown before the winning dice light up, and after.
	public float diceRollTime = 1f;
	public float diceOutcomeTime = 1f;

	private Nation attackingNation;
	private Nation defendingNation;
	private int attackingLosses;
	private int defendingLosses;
	private List<int> attackingDice;
	private List<int> defendingDice;
	private bool conqueredNation = false;

	public Nation AttackingNation {
		get { return attackingNation; }
	}

	public Nation DefendingNation {
		get { return defendingNation; }
	}

	public List<int> AttackingDice {
		get { return attackingDice; }
	}

	public List<int> DefendingDice {
		get { return defendingDice; }
	}

	public bool ConqueredNation {
		get { return conqueredNation; }
	}

	public void Init(int actionId, Player actionOrigin, Nation attackFrom, Nation attackTo) {
		InitAction(actionId, actionOrigin, PlayerActionType.ATTACK_ACTION);
		attackingNation = attackFrom;
		defendingNation = attackTo;
		RollDice();
	}

	/// <summary>
	/// An attack rolled elsewhere (another client), with its dice and losses as sent.
	/// </summary>
	public void Init(int actionId, Player actionOrigin, Nation attackFrom, Nation attackTo, int attackingLosses, int defendingLosses, List<int> attackingDice, List<int> defendingDice) {
		InitAction(actionId, actionOrigin, PlayerActionType.ATTACK_ACTION);
		attackingNation = attackFrom;
		defendingNation = attackTo;
		this.attackingLosses = attackingLosses;
		this.defendingLosses = defendingLosses;
		this.attackingDice = attackingDice;
		this.defendingDice = defendingDice;
	}

	private void RollDice() {
		attackingDice = Roll(Mathf.Min(3, attackingNation.Troops - 1));
		defendingDice = Roll(Mathf.Min(3, defendingNation.Troops));
		attackingLosses = 0;
		defendingLosses = 0;
		int pairs = Mathf.Min(attackingDice.Count, defendingDice.Count);
		for (int i = 0; i < pairs; i++) {
			if (attackingDice[i] > defendingDice[i]) {
				defendingLosses++;
			} else {
				attackingLosses++;
			}
		}
	}

	private static List<int> Roll(int count) {
		List<int> dice = new List<int>();
		for (int i = 0; i < count; i++) {
			dice.Add(Random.Range(1, 7));
		}
		dice.Sort((a, b) => b - a);
		return dice;
	}

	/// <summary>
	/// With "showDice" on, the dice are shown and lit before the losses apply; otherwise the
	/// losses apply at once.
	/// </summary>
	protected override void Execute() {
		GameViewController gvc = GameViewController.Instance;
		if (PlayerPrefs.GetInt("showDice", 1) == 1 && gvc.diceDeckViewController != null
			&& attackingNation.Owner != null && defendingNation.Owner != null) {
			StartCoroutine(ShowDiceAndResolve(gvc.diceDeckViewController));
		} else {
			Resolve();
			fullyExecuted = true;
		}
	}

	/// <summary>
	/// A failing dice view (logged) does not keep the attack from resolving, since the other
	/// clients resolve it too.
	/// </summary>
	private IEnumerator ShowDiceAndResolve(DiceDeckViewController diceView) {
		if (DiceViewStep(() => diceView.ShowDice(this))) {
			yield return new WaitForSeconds(diceRollTime);
			DiceViewStep(() => diceView.ShowOutcomeGlow(this));
			yield return new WaitForSeconds(diceOutcomeTime);
			DiceViewStep(() => diceView.Hide());
		}
		try {
			Resolve();
		} catch (System.Exception exception) {
			Debug.LogException(exception);
		}
		fullyExecuted = true;
	}

	private static bool DiceViewStep(System.Action step) {
		try {
			step();
			return true;
		} catch (System.Exception exception) {
			Debug.LogException(exception);
			return false;
		}
	}

	/// <summary>
	/// The rules first (losses, conquest, elimination, objective), the effects on screen after.
	/// </summary>
	private void Resolve() {
		GameViewController gvc = GameViewController.Instance;
		Player defender = defendingNation.Owner;

		attackingNation.Troops -= attackingLosses;
		defendingNation.Troops -= defendingLosses;

		actionOrigin.hasAttacked = true;
		actionOrigin.NumberOfTroopsLostInGame += attackingLosses;
		actionOrigin.NumberOfTroopsKilledInGame += defendingLosses;
		if (defender != null) {
			defender.hasBeenAttacked = true;
			defender.NumberOfTroopsLostInGame += defendingLosses;
			defender.NumberOfTroopsKilledInGame += attackingLosses;
			if (!actionOrigin.attackedByInTurn.Contains(defender)) {
				actionOrigin.attackedByInTurn.Add(defender);
			}
		}
		Debug.Log(actionOrigin.playerName + " attacks " + defendingNation.nationId + " from " + attackingNation.nationId
			+ ": dice " + string.Join(",", attackingDice) + " vs " + string.Join(",", defendingDice)
			+ ", losses " + attackingLosses + " / " + defendingLosses);

		if (defendingNation.Troops <= 0) {
			Conquer(defender);
		}
		UpdateTroopLabel(attackingNation);
		UpdateTroopLabel(defendingNation);

		if (conqueredNation) {
			CheckElimination(defender);
		}

		// The explosion (with the attack sound) marks every attack on the defending nation.
		gvc.createExplosionForNation(defendingNation);
		if (conqueredNation && gvc.IsPlayerLocal(actionOrigin)) {
			gvc.ShowConquistedCountryBanner();
		}
		// The local attacker's panel comes back with the new troop counts, ready to attack again;
		// after a conquest GameViewController hands over to the move troop tool instead.
		if (!conqueredNation && gvc.IsPlayerLocal(actionOrigin) && gvc.playerTool is AttackNationTool && gvc.playerTool.enabled) {
			gvc.playerTool.UpdateUserInterface();
		}
	}

	private void Conquer(Player defender) {
		conqueredNation = true;

		if (defender != null) {
			defender.NationsOwned.Remove(defendingNation);
			defender.NumberOfNationsLostInGame++;
		}
		defendingNation.Owner = actionOrigin;
		actionOrigin.NationsOwned.Add(defendingNation);
		// One attacking troop always moves in; the tools may move up to two more.
		attackingNation.Troops -= 1;
		defendingNation.Troops = 1;

		actionOrigin.NumberOfConqueredNationsInTurn++;
		actionOrigin.NumberOfConqueredNationsInGame++;
		actionOrigin.conqueredNationsInTurn.Add(defendingNation);
		actionOrigin.LastConqueredNation = defendingNation;
		actionOrigin.LastAttackingNation = attackingNation;
		Debug.Log(actionOrigin.playerName + " conquered nation " + defendingNation.nationId);
	}

	/// <summary>
	/// A defender left with no nations is out; the killer is recorded for the destroy objectives
	/// and the loser's cards go back to the deck. Then, in objective games, the attacker's objective
	/// is checked.
	/// </summary>
	private void CheckElimination(Player defender) {
		Game game = actionOrigin.game;
		if (defender != null && defender.NationsOwned.Count == 0 && !defender.Lost) {
			defender.killer = actionOrigin;
			foreach (Card card in defender.Cards) {
				card.HeldByPlayer = false;
				card.AlreadyUsed = false;
			}
			defender.SetPlayerLost(LostReason.LOST_REASON_KILLED, false);
		}

		if (!game.Finished && game.GameType == GameType.OBJECTIVE_GAME_TYPE
			&& ObjectiveManager.checkObjectiveAchieved(actionOrigin, actionOrigin.objectiveId, game)) {
			ObjectiveAchieved(game);
		}
	}

	/// <summary>
	/// Everyone else loses, keeping their nations; the last of them finishes the game with the
	/// origin as winner.
	/// </summary>
	private void ObjectiveAchieved(Game game) {
		Debug.Log(actionOrigin.playerName + " achieved the objective " + actionOrigin.objectiveId);
		foreach (Player player in game.Players) {
			if (player != actionOrigin && !player.Lost) {
				player.SetPlayerLost(LostReason.LOST_REASON_OTHER_PLAYER_OBJECTIVE_ACHIEVED, true);
			}
		}
		game.winner = actionOrigin;
		game.winReason = winReason.OBJECTIVE;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ht["AttackingNationId"] = attackingNation.nationId;
		ht["DefendingNationId"] = defendingNation.nationId;
		ht["AttackingLosses"] = attackingLosses;
		ht["DefendingLosses"] = defendingLosses;
		ht["AttackingDice"] = new ArrayList(attackingDice);
		ht["DefendingDice"] = new ArrayList(defendingDice);
		return ht;
	}
}
