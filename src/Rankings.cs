/*
 * Switches the ranking screen between the panels in RankingPanels, leaving only the chosen one
 * active and recording it in CurrentActivePanel. Enabling the object opens the monthly panel.
 * Start disables monthly navigation when no monthly tournament is stored, and titles the date
 * labels from the stored month text. GetTournamentCallBack turns a monthly tournament's start date
 * into localized month names and saves them to PlayerPrefs for later screens.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DorvaVia;

public class Rankings : MonoBehaviour
{
    /// <summary>
    /// The Show methods use indexes 0 to 5, and ResetPlayerRankingPosition expects a
    /// PlayerRankingBanner at index 2.
    /// </summary>
    public GameObject[] RankingPanels;
    public Text FromToDate;
    public Text FromToDateFull;
    public Button MonthlyButton;
    public Button GoToMonthlyRanking;
    public int CurrentActivePanel;

    void Start()
    {
        if (!PlayerPrefs.HasKey("MonthlyTournament"))
        {
            MonthlyButton.interactable = false;
            GoToMonthlyRanking.gameObject.SetActive(false);
        }
        if (PlayerPrefs.HasKey("MonthlyFromToDate"))
        {

            FromToDate.text = Localization.Instance.Localize("Ranking") + " <color=#9eab49>" + PlayerPrefs.GetString("MonthlyFromToDate").ToUpper() + "</color>";
            FromToDateFull.text = Localization.Instance.Localize("Ranking") + " <color=#9eab49>" + PlayerPrefs.GetString("MonthlyFromToDate").ToUpper() + "</color>";
        }
    }

    void OnEnable()
    {
        // OnEnable runs on every activation, so reopening the screen always returns to panel 1.
        ShowMonthRanking();
    }

    public void ResetPlayerRankingPosition()
    {
        AudioManager.instance.PlaySfx("snd_button");
        RankingPanels[2].GetComponent<PlayerRankingBanner>().ResetPosition();
    }

    public void ShowMonthRanking()
    {
		AudioManager.instance.PlaySfx ("snd_ranking");
		HideAllPanels ();
		ShowPanel (1);
		CurrentActivePanel = 1;
    }

    public void ShowMonthFullRanking()
    {
		AudioManager.instance.PlaySfx ("snd_ranking");
		HideAllPanels ();
		ShowPanel (2);
		CurrentActivePanel = 2;
    }

    public void ShowAllTimeRanking()
    {
		AudioManager.instance.PlaySfx ("snd_ranking");
		HideAllPanels ();
		ShowPanel (3);
		CurrentActivePanel = 3;
    }

    public void ShowAllTimeFullRanking()
    {
		AudioManager.instance.PlaySfx ("snd_ranking");
		HideAllPanels ();
		ShowPanel (4);
		CurrentActivePanel = 4;
    }

    public void ShowPreviousMonthRanking()
    {
		AudioManager.instance.PlaySfx ("snd_ranking");
		HideAllPanels ();
		ShowPanel (5);
		CurrentActivePanel = 5;
    }

    public void ResetRankingView()
    {
        HideAllPanels();
        ShowPanel(0);
        CurrentActivePanel = 0;
    }


    //menu de navegacion
    private void HideAllPanels()
    {
        // Every panel is hidden first, so each Show call leaves only its chosen panel active.
        for (int i = 0; i < RankingPanels.Length; i++)
        {
            HidePanel(i);
        }
    }

    //pasa de seccion a seccion
    private void ShowPanel(int i)
    {
        RankingPanels[i].SetActive(true);
        CurrentActivePanel = i;
    }

    private void HidePanel(int i)
    {
        RankingPanels[i].SetActive(false);
    }

    public void GetTournamentCallBack(List<Tournament> tournaments)
    {
        foreach (Tournament tournament in tournaments)
        {
            if (tournament.type == "Monthly")
            {
				// Languages other than the four listed map to en-US through the default case.
				System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(GetCultureInfoCode(Localization.GetDefaultLanguage()));
				System.Globalization.DateTimeFormatInfo dtfi = ci.DateTimeFormat;


				// The date is parsed with that culture's formats and its month is read in UTC, so
				// an offset can shift it: a start at 00:00 +03:00 on the 1st becomes the previous
				// day in UTC.
				var date = System.DateTimeOffset.Parse(tournament.fromDate, ci);
				int monthIndex = date.UtcDateTime.Month-1;
				// GetMonthName expects 1 to 13. March gives monthIndex 2, which is February, and
				// January gives 0, which becomes 12, December.
				if (monthIndex <= 0) //si llega a buscar algun racimo fuera del rango del date time format
					monthIndex = monthIndex+12;
				PlayerPrefs.SetString ("PreviousMonth", dtfi.GetMonthName(monthIndex));
				if (FromToDate != null)
				{
					// Only the first letter is raised, since month names may come back in
					// lowercase.
					FromToDate.text = UppercaseFirst(dtfi.GetMonthName(date.UtcDateTime.Month));
				}
				// Saved for Start and the ranking titles, which read MonthlyFromToDate later.
				PlayerPrefs.SetString ("MonthlyFromToDate", UppercaseFirst(dtfi.GetMonthName(date.UtcDateTime.Month)));
            }
        }
    }

	private string GetCultureInfoCode(string language){
		var cultureCode = string.Empty;

		switch (language) {
		case "Portuguese":
			cultureCode = "pt-BR";
			break;
		case "Spanish":
			cultureCode = "es-AR";
			break;
		case "Chinese":
			cultureCode = "zh-CN";
			break;
		case "English":
			cultureCode = "en-US";
			break;
		default:
			cultureCode = "en-US";
			break;
		}
		return cultureCode;
	}

	private string UppercaseFirst(string s)
	{
		// Check for empty string.
		if (string.IsNullOrEmpty(s))
		{
			return string.Empty;
		}
		// Return char and concat substring.
		char[] letters = s.ToCharArray ();
		// Only the first character is changed, using the current culture's casing rules; the rest
		// is kept as returned.
		letters [0] = char.ToUpper (letters [0]);
		return new string (letters);
	}
}
