/*
 * Tests the profile scene and achievements against the server fixture, which each test starts in
 * its constructor and stops in Dispose. Each test registers and logs in a new account through
 * AccountTests, drives the menu with Play.Run or Commands.Run, and polls with ServerFixture.Until
 * inside Assert.True. OpenProfile is shared by two tests and waits for the profile's grid of
 * thirty achievement icons before returning them.
 */
using System;
using System.Linq;
using DorvaVia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The profile scene and the achievements.</summary>
public class ProfileTests : IDisposable
{
	public ProfileTests ()
	{
		ServerFixture.Up ();
	}

	public void Dispose ()
	{
		ServerFixture.Down ();
	}

	/// <summary>
	/// Returns the AchievementIcon components under the profile's grid once the grid has thirty
	/// children, as the profile fills it after opening.
	/// </summary>
	static AchievementIcon[] OpenProfile ()
	{
		Play.Run ("call MainMenuViewController.Profile");
		Assert.True (ServerFixture.Until (() => ProfileViewController.Instance?.grid.transform.childCount == 30));
		return ProfileViewController.Instance.grid.GetComponentsInChildren<AchievementIcon> ();
	}

	[Fact]
	public void ProfileShowsThePlayerHisMonthlyPointsAndTheAchievements ()
	{
		AccountTests.Menu ();
		string email = AccountTests.Register ();
		AccountTests.LogIn (email);
		// Without points yet the profile shows none; once it is left, none of its handlers stays.
		OpenProfile ();
		Assert.True (ServerFixture.Until (() => ProfileViewController.Instance.position.text == "-"));
		Play.Run ("call ProfileViewController.Back");
		// Unity's == reports a destroyed object as null, so this waits until no handler on the
		// services belongs to a destroyed ProfileViewController.
		Assert.True (ServerFixture.Until (() => !RankingTests.Listeners ().Any (l => l is ProfileViewController && l == null)));
		// Recorded before reopening, so the profile shows 9 points and a "# " position instead of
		// "-".
		AccountTests.SavePoints (9);
		AchievementIcon[] icons = OpenProfile ();
		ProfileViewController profile = ProfileViewController.Instance;
		Assert.True (ServerFixture.Until (() => profile.points.text == "9"));
		Assert.StartsWith ("# ", profile.position.text);
		Assert.Equal (email, profile.email.text);
		// The expected user name is the email's part before '@', which is the name
		// RankingTests.Nick also derives from an email.
		Assert.Equal (email.Substring (0, email.IndexOf ('@')), profile.userName.text);
		Assert.NotNull (profile.profileImg.sprite);
		Assert.Equal (Enumerable.Range (0, 30).Select (i => "Achiv" + i), icons.Select (icon => icon.achievementTag));
		Assert.Equal (icons [0].description, profile.achievementDescription.text);

		// A touch on an icon shows its description.
		icons [14].GetComponent<Button> ().onClick.Invoke ();
		Assert.Equal (Localization.Instance.Localize ("AchivDesc14"), profile.achievementDescription.text);
		Assert.Equal (Localization.Instance.Localize ("AchivName14"), profile.achievementName.text);
	}

	[Fact]
	public void ProfileOpenedAsTheNetworkDropsShowsNoPoints ()
	{
		AccountTests.Menu ();
		AccountTests.LogIn (AccountTests.Register ());
		Commands.Run ("call MainMenuViewController.Profile");
		// Stopping the server right after the call makes the points request fail; the grid must
		// still fill, the points show "-" and the spinner hide.
		ServerFixture.Down ();
		Assert.True (ServerFixture.Until (() => ProfileViewController.Instance?.grid.transform.childCount == 30));
		ProfileViewController profile = ProfileViewController.Instance;
		Assert.True (ServerFixture.Until (() => profile.points.text == "-"));
		Assert.False (profile.pointsSpinner.activeSelf);
	}

	[Fact]
	public void AnAchievementIsSentOnceAndFoundAtTheNextLogin ()
	{
		AccountTests.Menu ();
		string email = AccountTests.Register ();
		AccountTests.LogIn (email);
		int sent = 0;
		ElvitroManager.achievementServices.onAchievementCreated += achievement => sent++;
		Player player = new GameObject ("Player").AddComponent<Player> ();
		AchievementManager.Instance.setAchievement (5, player);
		// The second call with the same number must send nothing: sent stays 1 even after another
		// second of frames, and the player's list holds 5 once.
		AchievementManager.Instance.setAchievement (5, player);
		Assert.True (ServerFixture.Until (() => sent == 1));
		Play.Run ("wait 1");
		Assert.Equal (1, sent);
		Assert.Equal (new[] { 5 }, player.achievementsThisGame);

		Play.Run ("call MainMenuViewController.CloseSession");
		AccountTests.LogIn (email);
		// After logging in again, the user data loaded from the server holds the one achievement,
		// so only Achiv5's icon is drawn white.
		Assert.True (ServerFixture.Until (() => Singleton<UserData>.instance.GetAchievements ()?.Count == 1));
		AchievementIcon[] icons = OpenProfile ();
		Assert.Equal (new[] { "Achiv5" }, icons.Where (icon => icon.GetComponent<Image> ().color.Equals (Color.white)).Select (icon => icon.achievementTag));
	}

	[Fact]
	public void AttackingEveryOtherPlayerInATurnEarnsAchievementFive ()
	{
		AccountTests.Menu ();
		AccountTests.LogIn (AccountTests.Register ());
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline", "call OfflineGameOptionsViewController.StartGame");
		Game game = Game.Instance;
		Player human = OfflineTests.PlayUntil (game, PlayerPhase.ATTACK);
		(Nation from, Nation to) = OfflineTests.Front (human, 20);
		Play.Run ("tap " + from.nationId, "tap " + to.nationId, "call GameViewController.doAction", "wait 2");
		// Ends the human's turn, pressing EndAttackAnyway while the attack pop-up is open, until
		// another player is active.
		while (game.GetActivePlayer () == human)
			Play.Run (OfflineTests.Gvc.ataquePopUp.activeSelf ? "press EndAttackAnyway" : "call GameViewController.EndPhase");
		Assert.True (ServerFixture.Until (() => human.achievementsThisGame.Contains (5)));
	}
}
