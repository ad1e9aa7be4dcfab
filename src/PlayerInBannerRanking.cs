/*
 * Shows one ranking row: rank and points are set at once, while the name, avatar and highlight
 * wait for an asynchronous user lookup. Every row subscribes to the shared userServices events, so
 * each handler checks the reply's id and removes its own handlers once its user answers. In a
 * historic banner a failed lookup takes the row out of the banner's list, destroys it, shrinks the
 * container and renumbers the rows left.
 */
using UnityEngine;
using UnityEngine.UI;
using DorvaVia;

public class PlayerInBannerRanking : MonoBehaviour {

	public Text Ranking;
	public Text Name;
	public Text Points;
	public Image PlayerAvatar;
	public GameObject PlayerHighLight;
	public PlayerRankingBanner PRB;

	string userId;

	//colocar los datos en el banner, cuando recibe los puntajes
	public void SetDataInBanner(string ranking, string userIdParam, string points)
    {
		try{
            if (PRB.IsHistoric)
            {
                // Only historic banners listen for failures, so elsewhere a failed lookup leaves
                // the row in place with its success handler still attached.
                ElvitroManager.userServices.onFindFail += GetUserErrorCallback;
            }
			userId = userIdParam;
            ElvitroManager.userServices.onFindSuccessfull += GetUserCallBack;
            ElvitroManager.userServices.FindUser(userId);     
		}catch(System.Exception ex){
            Name.text = "Cargando...";
            Debug.LogError("PlayerInBannerRanking Exception: " + ex.Message);
		}

		// This runs after the try and catch, so rank and points appear even when the lookup call
		// throws.
		Ranking.text = "# "+ranking;
		Points.text = points;
	}

	public void SetDataInBannerSoyEspecial(string ranking, string name, string points){
		Name.text = name;
		Ranking.text = "# "+ranking;
		Points.text = points;
	}

	public void SetDataInBannerNotPlayed(string ranking, string playerName, string points){
		Name.text = playerName;
		Ranking.text = "# "+ranking;
		Points.text = points;
	}

	//callback del codigo anterior
	void GetUserCallBack(User user){
        if(userId == user.id)
        {
            if (PlayerAvatar != null)
                ImageDownloader.GetImageByUrl(user.profilePicturePath, PlayerAvatar);
            if (Name != null && user.nickName != null)
                Name.text = user.nickName;
            // Highlights the row whose shown nickname equals the logged-in user's.
            if (UserData.instance.GetUser() != null && Name.text == UserData.instance.GetUser().nickName && PlayerHighLight != null)
                PlayerHighLight.SetActive(true);
            // Its own reply is the last this row waits for.
            ElvitroManager.userServices.onFindSuccessfull -= GetUserCallBack;
            ElvitroManager.userServices.onFindFail -= GetUserErrorCallback;
        }
	}

	void GetUserErrorCallback(string error, string id){

		if(userId == id){
			ElvitroManager.userServices.onFindSuccessfull -= GetUserCallBack;
			ElvitroManager.userServices.onFindFail -= GetUserErrorCallback;
			PRB.playersList.Remove(this);
			Destroy(gameObject);
			PRB.SetContainerSize(PRB.playersList.Count);
			ReArrange();
		}
	}

    void ReArrange()
    {
        for (int i = 0; i < PRB.playersList.Count; ++i)
        {
            // Renumbers from 1 by list order, so after the second of three rows is removed the
            // others read #1 and #2.
            PRB.playersList[i].Ranking.text = "#" + (i + 1).ToString();
        }
    }
}
