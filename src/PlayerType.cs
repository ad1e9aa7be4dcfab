/*
 * Player kinds: human, CPU and none, with TOTAL_PLAYER_TYPE as the last value.
 */
using UnityEngine;

public enum PlayerType
{
	HUMAN_PLAYER_TYPE,  CPU_PLAYER_TYPE, NONE_PLAYER_TYPE, TOTAL_PLAYER_TYPE
}
