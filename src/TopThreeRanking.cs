using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using DorvaVia;

/// <summary>
/// Top three of a tournament. Online it requests them; offline it reads names and points cached in
/// PlayerPrefs.
/// </summary>
public class TopThreeRanking : MonoBehaviour
{

    public Text[] TopPlayersName;
    public Text[] TopPlayersPoints;
    public Image[] TopPlayersImage;
    public bool IsAnualTournament;
    public bool IsPreviousTournament;
    public MainMenuViewController mmvc;
    public Text rankingTitle;
    List<string> playersInOrder = new List<string>();
    HashSet<string> usersAnswered = new HashSet<string>();
    string[] UsersIDs = new string[3] { string.Empty, string.Empty, string.Empty };
    // Use this for initialization
    void Start()
    {
        if (mmvc.ConnectedToInternet())
        {
            // Only the current monthly view requests data. The previous-month view sets its title
            // only.
            if (IsAnualTournament)
            {
            }
            else if (IsPreviousTournament)
            {
                rankingTitle.text = Localization.Instance.Localize("Ranking") + " <color=#9eab49>" + PlayerPrefs.GetString("PreviousMonth").ToUpper() + "</color>";
            }
            else
            {
                rankingTitle.text = Localization.Instance.Localize("Ranking") + " <color=#9eab49>" + PlayerPrefs.GetString("MonthlyFromToDate").ToUpper() + "</color>";
                ElvitroManager.tournamentServices.onGetTournamentRankingSuccessfull += GetTopRankersCallBack;
                ElvitroManager.tournamentServices.GetTournamentRanking(PlayerPrefs.GetString("MonthlyTournament"), 1, 3);
            }
        }
        else
        {
            OfflinePreviousTopRankers();
        }
    }

    private void GetTopRankersCallBack(List<PlayerInRanking> players)
    {
        if (players.Count == 0)
        {
            Debug.LogError("No hay ranking disponible");
        }
        else
        {
            for (int i = 0; i < players.Count; i++)
            {
                try
                {
                    // A result past the three slots throws, and the error is logged for that
                    // player only.
                    TopPlayersPoints[i].text = players[i].accumulatedPoints;
                    // playersInOrder keeps the result order, which maps each later user reply to
                    // its slot.
                    playersInOrder.Add(players[i].user.id);
                    // Subscribed once per player. The handler detaches on a reply for an id not in
                    // the list, or once every player in it has answered.
                    ElvitroManager.userServices.onFindSuccessfull += GetUserCallBack;
                    ElvitroManager.userServices.FindUser(players[i].user.id);
                    if (!IsPreviousTournament)
                    {
                        // Points are cached per slot for the offline view; names are cached when
                        // the user reply arrives, and the slot's older name is dropped until then.
                        PlayerPrefs.SetString("TopPlayerPoints" + i, players[i].accumulatedPoints);
                        PlayerPrefs.DeleteKey("TopPlayerName" + i);
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError(ex.Message);
                }
            }
        }
        

        ElvitroManager.tournamentServices.onGetTournamentRankingSuccessfull -= GetTopRankersCallBack;
    }

    private void GetUserCallBack(User user)
    {

            // Replies for users outside the top list are ignored.
            int index = playersInOrder.IndexOf(user.id);
            if (index == -1)
            {  
                ElvitroManager.userServices.onFindSuccessfull -= GetUserCallBack;
                return;
            }
            TopPlayersName[index].text = user.nickName;
            ImageDownloader.GetImageByUrl(user.thumbnailPicturePath, TopPlayersImage[index]);
            PlayerPrefs.SetString("TopPlayerName" + index, user.nickName);
            // Each player added a copy of this handler and every copy runs on each reply, so once
            // all of them have answered, each copy removes itself.
            usersAnswered.Add(user.id);
            if (usersAnswered.Count == playersInOrder.Count)
                ElvitroManager.userServices.onFindSuccessfull -= GetUserCallBack;
        
        
    }

    private void OfflinePreviousTopRankers()
    {
        // Without a cached first name there is nothing to show offline, so the error panel opens.
        if (!PlayerPrefs.HasKey("TopPlayerName0"))
        {
            mmvc.ShowErrorPanel();
        }
        else
        {
            for (int i = 0; i < 3; i++)
            {
                if (PlayerPrefs.HasKey("TopPlayerName" + i))
                {
                    TopPlayersName[i].text = PlayerPrefs.GetString("TopPlayerName" + i);
                    TopPlayersPoints[i].text = PlayerPrefs.GetString("TopPlayerPoints" + i);
                }
            }
        }
    }
}
