// The account parts of the "Menu" scene and the "Profile" scene, as the saved scenes held them: the
// login, register, reset-password and error panels with their inputs and buttons, the logged-in
// header, the ranking panels with their row prefab, the news popup, the AchievementManager's list of
// achievements, and the profile with its achievement icon prefab.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The 30 achievement names (the server's achievement list uses the same) and icons.</summary>
	static void Achievements (AchievementManager manager)
	{
		manager.AchivTags = Enumerable.Range (0, 30).Select (i => "Achiv" + i).ToList ();
		manager.AchivSprites = manager.AchivTags.Select (tag => {
			Sprite sprite = Sprite.Create (new Texture2D (1, 1), new Rect (0, 0, 1, 1), new Vector2 (0.5f, 0.5f));
			sprite.name = tag;
			return sprite;
		}).ToList ();
	}

	/// <summary>The login method, register, reset-password and error panels, and the logged-in header.</summary>
	static void Account (LoginMethodViewController login, MainMenuViewController menu, GameObject main)
	{
		Inside (login.loginMethodPanel, login, "mailInput", "passInput");
		Button (login.loginMethodPanel, "Login", login.LoginWithEmail);
		Button (login.loginMethodPanel, "Facebook", login.LoginWithFB);
		Button (login.loginMethodPanel, "Register", login.OpenRegisterPanel);
		Button (login.loginMethodPanel, "ResetPassword", login.OpenResetPasswordPanel);
		Button (login.loginMethodPanel, "CloseLogin", login.Close);

		Inside (login.registerPanel, login, "RegMailInput", "RegPassInput", "RegRePassinput");
		login.registerButton = Button (login.registerPanel, "Register", login.RegisterWithEmail);
		Button (login.registerPanel, "CloseRegister", login.CloseRegisterPanel);
		Localized (login.successfullRegisterPanel, "Registered", "Congrats");
		Button (login.successfullRegisterPanel, "CloseRegistered", () => login.successfullRegisterPanel.SetActive (false));

		Inside (login.resetPasswordPanel, login, "resetPasswordInput");
		Button (login.resetPasswordPanel, "SendReset", login.SendResetPassEmail);
		Button (login.resetPasswordPanel, "CloseReset", login.CloseResetPasswordPanel);

		Inside (login.errorPanel, login, "errorPanelTitle", "errorText");
		login.restorePasswordButton = Button (login.errorPanel, "RestorePassword", login.RestorePasswordButtonAction).gameObject;
		login.restorePasswordButton.SetActive (false);
		Button (login.errorPanel, "CloseError", menu.CloseDarkPanel).onClick.AddListener (() => login.errorPanel.SetActive (false));

		// The header shown instead of the profile button once logged in: it opens the profile.
		menu.logged.AddComponent<Button> ().onClick.AddListener (menu.Profile);
		Inside (menu.logged, menu, "userName", "PlayerAvatar");
		Button (menu.logged, "Logout", menu.CloseSession);
		menu.profileButton = Button (main, "Profile", menu.Profile).gameObject;
		menu.talbetixButton = Button (main, "Talbetix", menu.RedirectToTALBETIX).gameObject;

		// The alerts: a message with its close button, and the update notice, closable when optional.
		AlertViewController alert = AlertViewController.Instance;
		Button (alert.alertObject, "CloseAlert", alert.Close);
		alert.closeButton = Button (alert.updatePopUp, "CloseUpdate", () => alert.updatePopUp.SetActive (false)).gameObject;
	}

	/// <summary>The ranking panels: 0 the choice, 1 the month's top three and own rank, 2 the month's
	/// full list, 3 the all-time top three and own rank, 4 the all-time full list, 5 the previous month.</summary>
	static void RankingPanels (Rankings rankings, MainMenuViewController menu)
	{
		EngineLoop.LeaveNull (typeof(PlayerInBannerRanking), "PRB");
		GameObject[] panels = rankings.RankingPanels = Enumerable.Range (0, 6).Select (i => Node (rankings.gameObject, "RankingPanel" + i)).ToArray ();
		rankings.MonthlyButton = Button (panels [0], "Monthly", rankings.ShowMonthRanking);
		Button (panels [0], "AllTime", rankings.ShowAllTimeRanking);
		menu.PlayerRankPrefabs = new[] { TopThree (panels [1], false, false), TopThree (panels [3], true, false), TopThree (panels [5], false, true) };
		rankings.FromToDate = Label (panels [1], "FromToDate");
		rankings.GoToMonthlyRanking = Button (panels [1], "FullMonthly", menu.ShowMonthlyFullRank);
		Button (panels [1], "PreviousMonth", rankings.ShowPreviousMonthRanking);
		Button (panels [1], "Login", () => menu.OpenLogInPopUp (0));
		Button (panels [3], "FullAllTime", menu.ShowAllTimeFullRanking);
		rankings.FromToDateFull = Label (panels [2], "FromToDateFull");
		FullList (panels [2], false).MyPosition_Button = Button (panels [2], "MyPosition", rankings.ResetPlayerRankingPosition);
		FullList (panels [4], true);
		Button (rankings.gameObject, "Back", menu.Close);
		Button (rankings.gameObject, "CloseRanking", menu.HideRankingPanel);
	}

	/// <summary>A tournament's top three (names, points, pictures) and the player's own rank in it.</summary>
	static PlayerRank TopThree (GameObject panel, bool allTime, bool previous)
	{
		var top = Child<TopThreeRanking> (panel, "TopThreeRanking");
		top.IsAnualTournament = allTime;
		top.IsPreviousTournament = previous;
		top.TopPlayersName = Enumerable.Range (1, 3).Select (i => Label (top.gameObject, "Name" + i)).ToArray ();
		top.TopPlayersPoints = Enumerable.Range (1, 3).Select (i => Label (top.gameObject, "Points" + i)).ToArray ();
		top.TopPlayersImage = Enumerable.Range (1, 3).Select (i => Child<Image> (top.gameObject, "Picture" + i)).ToArray ();
		var rank = Child<PlayerRank> (panel, "PlayerRank");
		rank.IsAnualTournament = allTime;
		rank.IsPreviousTournament = previous;
		return rank;
	}

	/// <summary>A full ranking list and its row prefab.</summary>
	static PlayerRankingBanner FullList (GameObject panel, bool historic)
	{
		var list = panel.AddComponent<PlayerRankingBanner> ();
		list.IsHistoric = historic;
		list.PlayersContainer = Node (panel, "PlayersContainer");
		var row = Child<PlayerInBannerRanking> (null, "PlayerInBannerRanking");
		row.Ranking = Label (row.gameObject, "Ranking");
		row.Name = Label (row.gameObject, "Name");
		row.Points = Label (row.gameObject, "Points");
		row.PlayerAvatar = Child<Image> (row.gameObject, "PlayerAvatar");
		row.PlayerHighLight = Node (row.gameObject, "PlayerHighLight", false);
		list.playerInBannerPrefab = EngineLoop.MakePrefab (row.gameObject);
		return list;
	}

	/// <summary>The news popup: a banner (picture and text) or a full picture.</summary>
	static void News (NewsPopUp news)
	{
		Hidden (news, "BannerPopUp", "FullPopUp", "DarkBackGround", "UiLayout");
		Inside (news.BannerPopUp, news, "bannerImage", "Content");
		Inside (news.FullPopUp, news, "fullImage");
		Button (news.BannerPopUp, "CloseNews", news.Close);
		Button (news.FullPopUp, "CloseNews", news.Close);
	}

	/// <summary>The profile: the player's data, points and achievements, back and logout.</summary>
	static void Profile ()
	{
		EngineLoop.LeaveNull (typeof(ProfileViewController), "currentAchievement");
		var profile = Add<ProfileViewController> ();
		Hidden (profile, "pointsObject", "closePanel");
		Button (profile.gameObject, "Back", profile.Back);
		Button (profile.gameObject, "Logout", profile.OpenClosePanel);
		Button (profile.closePanel, "ConfirmLogout", profile.CloseSession);
		Button (profile.closePanel, "CancelLogout", profile.CloseClosePanel);

		// An icon is dimmed until the player has the achievement; a touch shows its description.
		GameObject icon = Add ("AchievementIcon", typeof(Image), typeof(AchievementIcon), typeof(Button));
		icon.GetComponent<Image> ().color = new Color (0.3f, 0.3f, 0.3f, 1f);
		icon.GetComponent<Button> ().onClick.AddListener (icon.GetComponent<AchievementIcon> ().ChangeCurrentAchievement);
		Node (icon, "Selected", false);
		profile.achievementIconPrefab = EngineLoop.MakePrefab (icon);
	}
}
