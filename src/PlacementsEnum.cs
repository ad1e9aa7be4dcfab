/*
 * Seven named placements, from DEFAULT and OFFLINE through the online rooms to IN_GAME.
 */
using UnityEngine;

public enum PlacementsEnum
{
	DEFAULT,
	OFFLINE,
	PLAY_POPUP, 
	END_GAME, 
	ONLINE, 
	ONLINE_ROOMS,
	IN_GAME
}
