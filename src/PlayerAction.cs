using System.Collections;
using UnityEngine;

/// <summary>
/// One move of a player, made by ActionFactory and queued on the player. Player.Update calls Run
/// once, then removes the action and destroys its GameObject when FullyExecuted is set. SaveState
/// gives the message sent to the other clients, which GameViewController.HandleGameMessage reads
/// back into the same action.
/// </summary>
public abstract class PlayerAction : MonoBehaviour
{
	protected int actionId;
	protected Player actionOrigin;
	protected PlayerActionType actionType;
	protected bool fullyExecuted = false;
	private bool started = false;

	public Player ActionOrigin {
		get { return actionOrigin; }
	}

	public PlayerActionType ActionType {
		get { return actionType; }
	}

	public bool Started {
		get { return started; }
	}

	public bool FullyExecuted {
		get { return fullyExecuted; }
	}

	protected void InitAction(int actionId, Player actionOrigin, PlayerActionType actionType) {
		this.actionId = actionId;
		this.actionOrigin = actionOrigin;
		this.actionType = actionType;
		this.started = false;
		this.fullyExecuted = false;
	}

	/// <summary>
	/// Starts the action; an action that finishes at once sets fullyExecuted inside Execute, a
	/// longer one (an attack showing its dice) sets it from its coroutine. An exception (from a
	/// listener of the game's events, say) is logged and the action counts as executed, so the
	/// player's queue does not stop behind it.
	/// </summary>
	public void Run() {
		started = true;
		try {
			Execute();
		} catch (System.Exception exception) {
			Debug.LogException(exception);
			fullyExecuted = true;
		}
	}

	protected abstract void Execute();

	/// <summary>
	/// ActionId is the id this action was made with, which the receiver compares with its own
	/// ActionFactory.lastActionId; FromUserId is the playerId of the origin.
	/// </summary>
	public virtual Hashtable SaveState() {
		Hashtable ht = new Hashtable();
		ht["ActionId"] = actionId;
		ht["FromUserId"] = actionOrigin.playerId;
		ht["ActionType"] = actionType.ToString();
		return ht;
	}

	/// <summary>
	/// Shows the nation's troops on its map label.
	/// </summary>
	protected static void UpdateTroopLabel(Nation nation) {
		TextMesh text = nation.gameObject.GetComponentInChildren<TextMesh>();
		if (text != null) {
			text.text = nation.Troops.ToString();
		}
	}
}
