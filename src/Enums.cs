/*
 * Three two-valued enums that choose the game type, turn type and rotation type.
 */
using UnityEngine;

public enum GameType
{
	STRATEGIC_GAME_TYPE, OBJECTIVE_GAME_TYPE
}

public enum TurnType
{
	CLASSIC_TURN_TYPE, DIGITAL_TURN_TYPE
}

public enum RotationType
{
	NO_ROTATION_TYPE, CLASSIC_ROTATION_TYPE
}
