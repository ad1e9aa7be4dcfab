using UnityEngine;

/// <summary>
/// After a conquest: moves up to availableTroops more troops from the attacking nation into the
/// conquered one (GameViewController.AttackActionExecuted calls Init, then activates the tool).
/// OK sends the move; either way the attack tool comes back.
/// </summary>
public class MoveTroopTool : LocalPlayerTool
{
	protected const string TRANSLATE_EFFECT_KEY = "MOVE_TROOP_TOOL_TRANSLATE_EFFECT_KEY";

	private Nation fromNation;
	private Nation toNation;
	private int availableTroops;
	private int troopsToMove;

	/// <summary>
	/// Called before the tool is enabled, so OnEnable keeps these values.
	/// </summary>
	public void Init(Nation fromNation, Nation toNation, int availableTroops) {
		this.fromNation = fromNation;
		this.toNation = toNation;
		this.availableTroops = availableTroops;
		this.troopsToMove = 0;
	}

	/// <summary>
	/// Tapping the conquered nation adds a troop, tapping the attacking nation takes one back.
	/// </summary>
	public override void OnTap(Nation nation) {
		if (nation != null && nation == toNation) {
			AddTroop();
		} else if (nation != null && nation == fromNation) {
			SubtractTroop();
		} else {
			AudioManager.instance.PlaySfx("error");
		}
	}

	public override void AddTroop() {
		if (troopsToMove >= availableTroops) {
			return;
		}
		troopsToMove++;
		ShowPendingMove();
		UpdateUserInterface();
	}

	public override void SubtractTroop() {
		if (troopsToMove <= 0) {
			return;
		}
		troopsToMove--;
		ShowPendingMove();
		UpdateUserInterface();
	}

	private void ShowPendingMove() {
		ShowTroopLabel(fromNation, fromNation.Troops - troopsToMove);
		ShowTroopLabel(toNation, toNation.Troops + troopsToMove);
	}

	public override void Ok() {
		doAction();
	}

	public override void doAction() {
		if (fromNation != null && toNation != null && troopsToMove > 0) {
			MoveTroopAction action = ActionFactory.Instance.CreateMoveTroopAction(localPlayer, fromNation, toNation, troopsToMove);
			localPlayer.AddActionToQueue(action);
			if (gameViewController.OnlineGame) {
				gameViewController.SendAction(action);
			}
		}
		BackToAttack();
	}

	/// <summary>
	/// Leaves the conquered nation with the one troop that moved in.
	/// </summary>
	public override void onCancel() {
		BackToAttack();
	}

	private void BackToAttack() {
		gameViewController.ActivatePlayerTool(gameViewController.GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
	}

	public override void OnDisable() {
		base.OnDisable();
		RestoreTroopLabel(fromNation);
		RestoreTroopLabel(toNation);
		if (gameViewController != null) {
			EffectManager.instance.RemoveEffect(TRANSLATE_EFFECT_KEY, true);
			gameViewController.reagrupe.SetActive(false);
		}
		fromNation = null;
		toNation = null;
		troopsToMove = 0;
	}

	public override void UpdateUserInterface() {
		gameViewController.incorporacion.SetActive(false);
		gameViewController.ataque.SetActive(false);
		gameViewController.cancelButton.gameObject.SetActive(false);
		// The status button skips the move (GameViewController.EndPhase).
		gameViewController.StatusButton.gameObject.SetActive(true);
		gameViewController.StatusLabel.text = Localization.Instance.Localize("FinishMovingTroops");
		UpdateRegroupPanel(TRANSLATE_EFFECT_KEY, fromNation, toNation, troopsToMove, availableTroops);
	}
}
