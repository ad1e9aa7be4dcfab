/*
 * Closes or advances a ranking popup and plays a button sound. Closing can store a PlayerPrefs
 * flag so the popup is not shown again, and it leaves the main panel active for the next opening.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RankingPopup : MonoBehaviour
{
	public GameObject DarkBG;
	public GameObject MainPop;
	public GameObject FinalPop;
    public GameObject RankingPop;
	public Toggle DontShow;

	public void HideRankPopUp()
	{
        AudioManager.instance.PlaySfx("snd_button");
		
		if(DontShow.isOn)
		{
			PlayerPrefs.SetInt("DontShowRankingPopUPAgain",1);
		}
		
		MainPop.SetActive(true);
		FinalPop.SetActive(false);
		DarkBG.SetActive(false);
		RankingPop.SetActive(false);
	}
	
	public void ShowFinalPop()
	{
		AudioManager.instance.PlaySfx("snd_button");
		FinalPop.SetActive(true);
		MainPop.SetActive(false);
	}
}
