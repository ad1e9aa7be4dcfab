/// <summary>
/// Why a player lost: no reason, disconnect, killed, or another player achieved the objective.
/// </summary>
public enum LostReason
{
	NO_REASON,
	LOST_REASON_DISCONNECT,
	LOST_REASON_KILLED,
	LOST_REASON_OTHER_PLAYER_OBJECTIVE_ACHIEVED
}
