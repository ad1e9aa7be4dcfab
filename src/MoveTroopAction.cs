using System.Collections;
using UnityEngine;

/// <summary>
/// Moves troops between two nations of the origin: into a just-conquered nation, or between
/// neighbours when fortifying. Sent as "FromNationId", "ToNationId" and "Troops".
/// </summary>
public class MoveTroopAction : PlayerAction
{
	private Nation fromNation;
	private Nation toNation;
	private int troops;

	public void Init(int actionId, Player actionOrigin, Nation fromNation, Nation toNation, int troops) {
		InitAction(actionId, actionOrigin, PlayerActionType.MOVE_TROOPS_ACTION);
		this.fromNation = fromNation;
		this.toNation = toNation;
		this.troops = troops;
	}

	protected override void Execute() {
		// One troop always stays behind.
		int troopsToMove = Mathf.Max(0, Mathf.Min(troops, fromNation.Troops - 1));
		fromNation.Troops -= troopsToMove;
		toNation.Troops += troopsToMove;
		// Troops moved while fortifying cannot move again this round (see
		// Nation.NumberOfTroopsAvailableForMovement); troops following a conquest can.
		if (actionOrigin.PlayerPhase == PlayerPhase.FORTIFY) {
			toNation.NumberOfTroopsReceivedThisRound += troopsToMove;
		}
		UpdateTroopLabel(fromNation);
		UpdateTroopLabel(toNation);
		fullyExecuted = true;
	}

	public override Hashtable SaveState() {
		Hashtable ht = base.SaveState();
		ht["FromNationId"] = fromNation.nationId;
		ht["ToNationId"] = toNation.nationId;
		ht["Troops"] = troops;
		return ht;
	}
}
