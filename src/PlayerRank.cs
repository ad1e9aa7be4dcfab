using UnityEngine;
using UnityEngine.UI;
using DorvaVia;

/// <summary>
/// Shows the local player's own name, avatar, rank and points for the monthly, previous-month or
/// annual tournament.
/// </summary>
public class PlayerRank : MonoBehaviour {

	public Image PlayerAvatar;
	public Text PlayerName;
	public Text PlayerRanking;
	public Text PlayerPoints;
    public bool IsAnualTournament;
    public bool IsPreviousTournament;

	void Start () {

        GetData();

	}

    public void ResetData()
    {
        GetData();
    }

    public void GetData()
    {
        // The annual view makes no request; it shows only the stored name and avatar.
        if (IsAnualTournament)
        {
            SetPlayerDataAPP42();
            return;
        }
        // Both handlers are added on each call that makes a request, including ResetData. Whichever
        // runs removes both.
        ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull += GetPlayerDataCallBack;
        ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail += GetPlayerDataCallBackFail;
        if(IsPreviousTournament)
            ElvitroManager.tournamentServices.RetrievePlayerRankingInTournament(PlayerPrefs.GetString("PreviousMonthlyTournament"), PlayerPrefs.GetString("PlayerID"), 0);
        else
            ElvitroManager.tournamentServices.RetrievePlayerRankingInTournament(PlayerPrefs.GetString("MonthlyTournament"), PlayerPrefs.GetString("PlayerID"), 0);
    }

    //setear el nombre si es el ranking anual.. este no tiene puntos
    void SetPlayerDataAPP42()
    {
		if(PlayerPrefs.HasKey("PlayerName")){
			PlayerName.text = PlayerPrefs.GetString("PlayerName");
		}
		else{
			PlayerName.text = "- Login -";
		}
       
        // UserData.instance.GetUser() must not be null here.
        ImageDownloader.GetImageByUrl(UserData.instance.GetUser().profilePicturePath, PlayerAvatar);
    }

    //callback de seccion 3, mostrar datos de la posicion del jugador en el mensual
    void GetPlayerDataCallBack(System.Collections.Generic.List<PlayerInRanking> users)
    {
        try
        {
            PlayerName.text = PlayerPrefs.GetString("PlayerName");
            // The answer may be another request's, such as the list's players around this one, so
            // the local player's own entry is read. A list without it throws and lands in the catch,
            // which shows placeholders.
            PlayerInRanking own = users.Find(u => u.user.id == PlayerPrefs.GetString("PlayerID"));
            PlayerPoints.text = own.accumulatedPoints;
            PlayerRanking.text = "# " + own.position;
            ImageDownloader.GetImageByUrl(UserData.instance.GetUser().thumbnailPicturePath, PlayerAvatar);
        }catch(System.Exception ex)
        {
            PlayerRanking.text = "-";
            PlayerPoints.text = "#-";
            Debug.Log(ex.Message);
        }
        
        ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= GetPlayerDataCallBack;
        ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail -= GetPlayerDataCallBackFail;
    }

    void GetPlayerDataCallBackFail(string error)
    {
		// Falls back to "- Login -" when no player name is stored.
		if(PlayerPrefs.HasKey("PlayerName")){
			PlayerName.text = PlayerPrefs.GetString("PlayerName");
		}
		else{
			PlayerName.text = "- Login -";
		}
		PlayerRanking.text = "-";
		PlayerPoints.text = "#-";
		ElvitroManager.tournamentServices.onRetrieveUserTournamentRankingFail -= GetPlayerDataCallBackFail;
		ElvitroManager.tournamentServices.onRetrieveUserTournamenRankingSuccessfull -= GetPlayerDataCallBack;


	}
}
