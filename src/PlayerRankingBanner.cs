/*
 * Builds a ranking list with one PlayerInBannerRanking prefab instance per entry from the
 * tournament service. A historic banner asks for the annual tournament's entries. Otherwise it
 * asks for the monthly entries around the local player, and if that fails it falls back to the
 * monthly top list, with a not-played notice. Each callback sizes the container to fixed-height
 * slots and unsubscribes after one reply. ResetPosition then slides the container toward the local
 * player's row.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DorvaVia;
using System.Collections.Generic;

public class PlayerRankingBanner : MonoBehaviour
{

    public GameObject PlayersContainer;
    public GameObject playerInBannerPrefab;
    public Transform Position_zero;
    public bool IsHistoric;
    public Button MyPosition_Button;
    public Text NotPlayedText;
    public List<PlayerInBannerRanking> playersList;
    private int LocalPlayerIndex;
    private bool Moving;
    private int Resultcount;
    /// <summary>
    /// This is the row count asked for; the monthly request passes half of it, 10, as its last
    /// argument.
    /// </summary>
    private int amountOfPlayers = 20;
    public Text rankingTitle;
    /// <summary>
    /// Height of one row slot, used both by SetContainerSize and by the scroll target in Update.
    /// </summary>
    private float BannerHeight = 75;
    private float BannerWidth = 790;

    void Start()
    {
        playersList = new List<PlayerInBannerRanking>();
        if (IsHistoric)
        {
            ElvitroManager.tournamentServices.onGetTournamentRankingSuccessfull += GetHistoricRanking;
            // Only the success event is handled here, so a failed historic request adds no rows.
            ElvitroManager.tournamentServices.GetTournamentRanking(PlayerPrefs.GetString("AnualTournament"), 1, amountOfPlayers);
        }
        else
        {
            rankingTitle.text = Localization.Instance.Localize("Ranking") + " <color=#9eab49>" + PlayerPrefs.GetString("MonthlyFromToDate").ToUpper() + "</color>";
            ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull += GetPlayersCallBack;
            ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail += GetPlayersCallBackFail;
            ElvitroManager.tournamentServices.RetrievePlayerRankingInTournament(PlayerPrefs.GetString("MonthlyTournament"), PlayerPrefs.GetString("PlayerID"), amountOfPlayers / 2);
        }
        NotPlayedText.enabled = false;
    }

    public void GetHistoricRanking(List<PlayerInRanking> players)
    {
        // The container gets one slot per row, e.g. 20 rows give a height of 20 × 75 = 1500.
        SetContainerSize(players.Count);
        for (int i = 0; i < players.Count; ++i)
        {
            AddPlayerInRanking(players[i]);
        }
        ElvitroManager.tournamentServices.onGetTournamentRankingSuccessfull -= GetHistoricRanking;
    }

    //llega el callback de los puntajes y se llenan los banners
    void GetPlayersCallBack(System.Collections.Generic.List<PlayerInRanking> players)
    {
        Resultcount = players.Count;
        SetContainerSize(Resultcount);
        if (Resultcount != 0)
        {
            for (int i = 0; i < Resultcount; ++i)
            {
                AddPlayerInRanking(players[i]);
                // If the local player is absent, LocalPlayerIndex keeps its earlier value, 0 at
                // first.
                if (players[i].user.id == PlayerPrefs.GetString("PlayerID"))
                {
                    LocalPlayerIndex = i;
                }
            }
        }

        ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= GetPlayersCallBack;
        ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail -= GetPlayersCallBackFail;

    }

    //ranking vacio, llamar a los mejores si no hay reazon para llamar al back de ranking
    void GetPlayersCallBackFail(string error)
    {
        // A failed request for the player's surroundings falls back to the monthly top list,
        // handled by GetTopRankersCallBack.
        ElvitroManager.tournamentServices.onGetTournamentRankingSuccessfull += GetTopRankersCallBack;
        ElvitroManager.tournamentServices.GetTournamentRanking(PlayerPrefs.GetString("MonthlyTournament"), 1, amountOfPlayers);
        ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail -= GetPlayersCallBackFail;
        ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= GetPlayersCallBack;
    }

    //resetar posicion
    public void ResetPosition()
    {
        Moving = true;
        StartCoroutine(ResetTimer());
    }

    IEnumerator ResetTimer()
    {
        // Each call starts its own timer, and whichever finishes first clears Moving and stops the
        // slide.
        yield return new WaitForSeconds(2);
        Moving = false;
    }

    void Update()
    {
        if (Moving)
        {
            // The target y is Position_zero's y minus (Resultcount / 2) rows plus
            // (LocalPlayerIndex + 1) rows, using integer division. For 21 rows and the player at
            // index 10, 21 / 2 = 10, so y = zero.y − 750 + 825 = zero.y + 75. Each frame covers 2
            // × deltaTime of the remaining gap, so the motion eases out.
            PlayersContainer.transform.position = Vector3.Lerp(PlayersContainer.transform.position, new Vector3(Position_zero.transform.position.x, Position_zero.transform.position.y - (Resultcount / 2) * BannerHeight + (LocalPlayerIndex + 1) * BannerHeight, Position_zero.transform.position.z), 2 * Time.deltaTime);
        }
    }

    public void SetContainerSize(int size)
    {
        RectTransform rt = PlayersContainer.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(BannerWidth, BannerHeight * size);
    }

    public void NotPlayed()
    {
        GameObject player = Instantiate(playerInBannerPrefab);
        player.transform.SetParent(PlayersContainer.transform);
        player.transform.localScale = new Vector3(1, 1, 1);
        PlayerInBannerRanking player_ins = player.GetComponent<PlayerInBannerRanking>();
        // This row gets no banner reference and starts no lookup; it shows placeholders with the
        // stored player name.
        player_ins.SetDataInBannerNotPlayed("-----", PlayerPrefs.GetString("PlayerName"), "---");
        playersList.Add(player_ins);
    }

    //llama a cada banner para que active los datos
    public void AddPlayerInRanking(DorvaVia.PlayerInRanking player)
    {
        GameObject player_go = Instantiate(playerInBannerPrefab);
        player_go.transform.SetParent(PlayersContainer.transform);
        player_go.transform.localScale = new Vector3(1, 1, 1);
        PlayerInBannerRanking player_ins = player_go.GetComponent<PlayerInBannerRanking>();

        // PRB must be set before SetDataInBanner, which reads PRB.IsHistoric and whose failure
        // handler edits PRB's list.
        player_ins.PRB = this;

        player_ins.SetDataInBanner(player.position.ToString(), player.user.id, player.accumulatedPoints);
        playersList.Add(player_ins);
        



    }

    void GetTopRankersCallBack(System.Collections.Generic.List<PlayerInRanking> players)
    {
        if (players.Count == 0)
        {
            Debug.LogError("No hay ranking disponible");
        }
        else
        {
            SetContainerSize(players.Count);
            // In this fallback the own-position button is disabled and the not-played notice is
            // shown, blanked when no PlayerID is stored.
            MyPosition_Button.interactable = false;
            NotPlayedText.enabled = true;
            if (!PlayerPrefs.HasKey("PlayerID"))
            {
                NotPlayedText.text = string.Empty;
            }
            // An exception stops the remaining rows from being added, but the handler is still
            // removed below.
            try
            {
                for (int i = 0; i < players.Count; i++)
                {
                    AddPlayerInRanking(players[i]);
                }

            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

       
        // The handler is removed on an empty list too, so a later fallback must subscribe again.
        ElvitroManager.tournamentServices.onGetTournamentRankingSuccessfull -= GetTopRankersCallBack;

    }
}
