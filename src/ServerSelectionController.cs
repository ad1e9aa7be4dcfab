/*
 * Records, as five 0/1 PlayerPrefs flags, which backend services use a selected server URL. Awake
 * clears all five flags and loads scene index 1 at once, so a pass through this scene starts with
 * nothing selected. ButtonClick writes one flag per toggle and loads the Menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ServerSelectionController : MonoBehaviour {
    
    public static string SERVER_SELECTION_MATCH_URL_SELECTED = "ServerSelectionMatchUrlSelected";
    public static string SERVER_SELECTION_CRM_URL_SELECTED = "ServerSelectionCrmUrlSelected";
    public static string SERVER_SELECTION_ACHIEVEMENTS_URL_SELECTED = "ServerSelectionAchievementsUrlSelected";
    public static string SERVER_SELECTION_TOURNAMENT_URL_SELECTED = "ServerSelectionTournamentUrlSelected";
    public static string SERVER_SELECTION_USER_URL_SELECTED = "ServerSelectionUserUrlSelected";

    public Toggle matches;
    public Toggle crm;
    public Toggle achievements;
    public Toggle tournament;
    public Toggle user;

    void Awake() {
        PlayerPrefs.DeleteKey(SERVER_SELECTION_MATCH_URL_SELECTED);
        PlayerPrefs.DeleteKey(SERVER_SELECTION_CRM_URL_SELECTED);
        PlayerPrefs.DeleteKey(SERVER_SELECTION_ACHIEVEMENTS_URL_SELECTED);
        PlayerPrefs.DeleteKey(SERVER_SELECTION_TOURNAMENT_URL_SELECTED);
        PlayerPrefs.DeleteKey(SERVER_SELECTION_USER_URL_SELECTED);

        SceneManager.LoadScene(1);
    }
	public void ButtonClick() {

        PlayerPrefs.SetInt(SERVER_SELECTION_MATCH_URL_SELECTED, matches.isOn ? 1 : 0);
        PlayerPrefs.SetInt(SERVER_SELECTION_CRM_URL_SELECTED, crm.isOn ? 1 : 0);
        PlayerPrefs.SetInt(SERVER_SELECTION_ACHIEVEMENTS_URL_SELECTED, achievements.isOn ? 1 : 0);
        PlayerPrefs.SetInt(SERVER_SELECTION_TOURNAMENT_URL_SELECTED, tournament.isOn ? 1 : 0);
        PlayerPrefs.SetInt(SERVER_SELECTION_USER_URL_SELECTED, user.isOn ? 1 : 0);

        SceneManager.LoadScene("Menu");
    }

    public void SomethingChaned() {
        // Wipes every PlayerPrefs key, not just the five selection flags, so data stored by other
        // classes goes too.
        PlayerPrefs.DeleteAll();
    }
}
