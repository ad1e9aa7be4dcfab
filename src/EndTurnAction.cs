using UnityEngine;

/// <summary>
/// Ends the origin's turn through Game.EndTurn, which starts the next player's turn.
/// </summary>
public class EndTurnAction : PlayerAction
{
	public void Init(int actionId, Player actionOrigin) {
		InitAction(actionId, actionOrigin, PlayerActionType.END_TURN_ACTION);
	}

	protected override void Execute() {
		Game game = actionOrigin.game;
		// A turn that is no longer the origin's (already ended, or the game is over) is not ended
		// again.
		if (!game.Finished && game.GetActivePlayer() == actionOrigin) {
			game.EndTurn();
		} else {
			Debug.Log("End turn of " + actionOrigin.playerName + " ignored: not the active player");
		}
		fullyExecuted = true;
	}
}
