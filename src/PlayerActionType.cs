/*
 * Kinds of action a player can send, from placing troops and attacking to the card-based
 * reinforcement actions.
 */
using UnityEngine;

public enum PlayerActionType
{
	PLACE_TROOP_ACTION,
	ATTACK_ACTION,
	END_TURN_ACTION,
	MOVE_TROOPS_ACTION,
	SET_PLAYER_PHASE_ACTION,
	GIVE_CARD_ACTION,
	SINGLE_NATION_REINFORCEMENT_ACTION,
	REINFORCE_AND_DELETE_CARDS_ACTION
}
