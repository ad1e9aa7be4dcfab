using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// End of the turn: moves troops between neighbouring nations of the local player. First tap picks
/// an own nation with troops free to move (Nation.NumberOfTroopsAvailableForMovement) and an own
/// neighbour, second tap picks that neighbour; +/- set the troops and OK sends the move. Moves can
/// be repeated until the status button ends the phase.
/// </summary>
public class FortifyTroopTool : LocalPlayerTool
{
	protected const string TRANSLATE_EFFECT_KEY = "FORTIFY_TROOP_TOOL_TRANSLATE_EFFECT_KEY";

	private Nation selectedNation;
	private Nation targetNation;
	private int troopsToMove;
	private GameObject selectedNationGlow;
	private GameObject targetGlow;
	private List<GameObject> targetNationsGlows;

	private void Awake() {
		targetNationsGlows = new List<GameObject>();
	}

	public override void OnEnable() {
		base.OnEnable();
		selectedNation = null;
		targetNation = null;
		troopsToMove = 0;
	}

	public override void OnDisable() {
		base.OnDisable();
		ClearSelection();
		if (gameViewController != null) {
			EffectManager.instance.RemoveEffect(TRANSLATE_EFFECT_KEY, true);
			gameViewController.reagrupe.SetActive(false);
		}
	}

	/// <summary>
	/// A tap on an enemy nation is refused; on the selected nation it clears the selection; on an
	/// own neighbour it picks the destination; on any other own nation it starts again from there.
	/// </summary>
	public override void OnTap(Nation nation) {
		if (nation == null) {
			return;
		}
		if (nation.Owner != localPlayer) {
			AudioManager.instance.PlaySfx("error");
			return;
		}
		if (selectedNation == null) {
			SelectNation(nation);
		} else if (nation == selectedNation) {
			ClearSelection();
		} else if (nation == targetNation) {
			AddTroop();
			return;
		} else if (selectedNation.IsConnectedTo(nation)) {
			RestoreTroopLabel(selectedNation);
			RestoreTroopLabel(targetNation);
			DestroyGlow(ref targetGlow);
			targetNation = nation;
			troopsToMove = 0;
			targetGlow = Glow.CreateGlowFor(targetNation);
			DeleteTargetNationsGlows();
		} else {
			ClearSelection();
			SelectNation(nation);
		}
		UpdateUserInterface();
	}

	private void SelectNation(Nation nation) {
		if (nation.NumberOfTroopsAvailableForMovement > 0 && nation.HasFriendlyConnection()) {
			selectedNation = nation;
			selectedNationGlow = Glow.CreateGlowFor(selectedNation);
			foreach (Nation neighbour in selectedNation.connections) {
				if (neighbour.Owner == localPlayer) {
					targetNationsGlows.Add(Glow.CreateGlowFor(neighbour));
				}
			}
		} else {
			AudioManager.instance.PlaySfx("error");
		}
	}

	private void ClearSelection() {
		RestoreTroopLabel(selectedNation);
		RestoreTroopLabel(targetNation);
		DestroyGlow(ref selectedNationGlow);
		DestroyGlow(ref targetGlow);
		DeleteTargetNationsGlows();
		selectedNation = null;
		targetNation = null;
		troopsToMove = 0;
	}

	private void DeleteTargetNationsGlows() {
		if (targetNationsGlows == null) {
			return;
		}
		foreach (GameObject glow in targetNationsGlows) {
			Destroy(glow);
		}
		targetNationsGlows.Clear();
	}

	private static void DestroyGlow(ref GameObject glow) {
		if (glow != null) {
			Destroy(glow);
		}
		glow = null;
	}

	private int AvailableTroops() {
		return selectedNation == null ? 0 : selectedNation.NumberOfTroopsAvailableForMovement;
	}

	public override void AddTroop() {
		if (targetNation == null || troopsToMove >= AvailableTroops()) {
			return;
		}
		troopsToMove++;
		ShowPendingMove();
		UpdateUserInterface();
	}

	public override void SubtractTroop() {
		if (targetNation == null || troopsToMove <= 0) {
			return;
		}
		troopsToMove--;
		ShowPendingMove();
		UpdateUserInterface();
	}

	private void ShowPendingMove() {
		ShowTroopLabel(selectedNation, selectedNation.Troops - troopsToMove);
		ShowTroopLabel(targetNation, targetNation.Troops + troopsToMove);
	}

	public override void Ok() {
		doAction();
	}

	/// <summary>
	/// Sends the move and clears the selection for the next one.
	/// </summary>
	public override void doAction() {
		if (selectedNation != null && targetNation != null && troopsToMove > 0) {
			MoveTroopAction action = ActionFactory.Instance.CreateMoveTroopAction(localPlayer, selectedNation, targetNation, troopsToMove);
			localPlayer.AddActionToQueue(action);
			if (gameViewController.OnlineGame) {
				gameViewController.SendAction(action);
			}
		}
		ClearSelection();
		UpdateUserInterface();
	}

	public override void onCancel() {
		ClearSelection();
		UpdateUserInterface();
	}

	public override void UpdateUserInterface() {
		gameViewController.incorporacion.SetActive(false);
		gameViewController.ataque.SetActive(false);
		gameViewController.cancelButton.gameObject.SetActive(selectedNation != null);
		// The status button ends fortifying (GameViewController.EndPhase).
		gameViewController.StatusButton.gameObject.SetActive(true);
		gameViewController.StatusLabel.text = Localization.Instance.Localize("FinishFortifying");
		UpdateRegroupPanel(TRANSLATE_EFFECT_KEY, selectedNation, targetNation, troopsToMove, AvailableTroops());
	}
}
