/*
 * Shows a single player in its banner slot: first players[0], which requires a non-empty list,
 * then each active player passed in.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class InGameMiniBanner : MonoBehaviour
{
	public PlayerInBanner bannerPlayer;
	int lastPosition = 0;

	public void Init(List<Player> players)
	{
		bannerPlayer.Init(players[0], 0);		
	}
	
	public void ShowActivePlayer(Player player)
	{
		bannerPlayer.Init (player, 0);
	}
}
