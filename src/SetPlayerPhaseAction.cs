using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the origin to another phase of its turn. Sent as "Phase", the phase's int value.
/// </summary>
public class SetPlayerPhaseAction : PlayerAction
{
	private PlayerPhase phase;

	public void Init(int actionId, Player actionOrigin, PlayerPhase phase) {
		InitAction(actionId, actionOrigin, PlayerActionType.SET_PLAYER_PHASE_ACTION);
		this.phase = phase;
	}

	protected override void Execute() {
		actionOrigin.PlayerPhase = phase;
		GameViewController gvc = GameViewController.Instance;
		if (gvc != null && gvc.game != null && gvc.game.GetActivePlayer() == actionOrigin) {
			gvc.UpdateStatusLabel(actionOrigin);
		}
		fullyExecuted = true;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ht["Phase"] = (int)phase;
		return ht;
	}
}
