/*
 * Fills one game-over row for a player: name, position, a winner sprite and a circle tinted by
 * color id. For non-CPU players it subscribes to the ranking and user lookup events before sending
 * both requests, and the callbacks fill the ranking text and avatar. ShowObjectiveAndStats passes
 * the stored player to the game-over stats panel.
 */
using System.Collections.Generic;
using DorvaVia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game over player info cell class
/// </summary>
public class GameOverCell : MonoBehaviour {

	public Text position;
	public Text playerNameLabel;
	public Image PositionHolder;
	public Sprite PositionHolder_Winner;
	public Image PlayerAvatar;
	public Image NameBG;

    public Image circleBG;
    public Text Ranking;
	public Player player;
	/// <summary>
	/// Init with the specified player and position.
	/// </summary>
	/// <param name="player">Player class with name and troop count.</param>
	/// <param name="position">Position.</param>
	public void Init(Player player, int position)
	{
		// A null player leaves the cell unchanged and sends no requests.
		if(player != null)
		{
			this.player = player;

			if(playerNameLabel != null)
				this.playerNameLabel.text = this.player.playerName;

			if(this.position != null)
				this.position.text = position.ToString();

			// User ranking
			if (this.player.playerType == PlayerType.CPU_PLAYER_TYPE) {
				if(this.Ranking != null) 
					this.Ranking.text = string.Empty;
			} else {
				// Without a stored tournament key no ranking is requested and the text is cleared.
				if(PlayerPrefs.HasKey("MonthlyTournament")) {
					ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull += this.GetPlayerRankingCallBack;
					ElvitroManager.tournamentServices.RetrievePlayerRankingInTournament(PlayerPrefs.GetString("MonthlyTournament"), player.playerId, 0);
				}
				else {
					if(this.Ranking != null) 
						this.Ranking.text = string.Empty;
				}
				ElvitroManager.userServices.onFindSuccessfull += FindUserCallBack;
            	ElvitroManager.userServices.FindUser(player.playerId);
			}
				
			if(Game.Instance.winner != null && player == (Game.Instance.winner))
				if(PositionHolder != null)
					PositionHolder.sprite = PositionHolder_Winner;

            
			if (circleBG != null) circleBG.color = ColorManager.getColor(this.player.colorId);



		}
	
	}
	
	private void FindUserCallBack(User user) {
        // Results for other players are ignored and keep the handler attached; only a match sets
        // the avatar and unsubscribes.
        if(user.id == player.playerId) {
			ImageDownloader.GetImageByUrl (user.profilePicturePath, PlayerAvatar);

            ElvitroManager.userServices.onFindSuccessfull -= this.FindUserCallBack;
        }
    }

	public void ShowObjectiveAndStats()
	{
		// As first sibling, mainPanel draws behind its siblings, so the stats panel shows above
		// it.
		GameOverViewController.Instance.mainPanel.transform.SetAsFirstSibling();
		GameOverViewController.Instance.ShowObjectiveAndStats(player);
	}



    private void GetPlayerRankingCallBack(List<PlayerInRanking> playerList) {
        if(this.Ranking != null) { 
            // If this player is not in the list, the text is cleared and the handler stays
            // subscribed for later results.
            PlayerInRanking ranking = playerList.Find(p => p.user.id == this.player.playerId);

			if (ranking != null) {
                if (string.IsNullOrEmpty(ranking.position)) {
                    this.Ranking.text = string.Empty;
                }  else {
					// A position of "3" shows as "# 3".
					this.Ranking.text = "# "  + ranking.position;
				}

                ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= this.GetPlayerRankingCallBack;
            }  else {
				this.Ranking.text = string.Empty;
			}
        }
    }
}
