/*
 * Seven tool modes: placing, attacking, moving and fortifying troops, messages, cards, and
 * continent reinforcements.
 */
using UnityEngine;

public enum PlayerTools
{
	PLACE_TROOP_TOOL,
	ATTACK_NATION_TOOL,
	MOVE_TROOP_TOOL,
	FORTIFY_TROOP_TOOL,
	MESSAGE_TOOL,
	CARDS_TOOL,
	CONTINENT_REINFORCEMENTS_TOOL
}
