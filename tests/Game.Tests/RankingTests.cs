using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorvaVia;
using UnityEngine;
using Xunit;

/// <summary>The rankings: the month's and the all-time top three and full lists, and the player's own rank.</summary>
public class RankingTests : IDisposable
{
	public RankingTests ()
	{
		ServerFixture.Up ();
	}

	public void Dispose ()
	{
		ServerFixture.Down ();
	}

	static string Nick (string email)
	{
		return email.Substring (0, email.IndexOf ('@'));
	}

	[Fact]
	public void RecordedPointsAppearInOrder ()
	{
		AccountTests.Menu ();
		// Far more points than the other tests record, so these three lead both rankings.
		int[] points = { 300000, 100000, 200000 };
		string[] emails = points.Select (p => {
			string email = AccountTests.Register ();
			AccountTests.LogIn (email);
			AccountTests.SavePoints (p);
			Play.Run ("call MainMenuViewController.CloseSession");
			return email;
		}).ToArray ();
		string[] leaders = { Nick (emails [0]), Nick (emails [2]), Nick (emails [1]) };

		MainMenuViewController menu = AccountTests.LogIn (emails [2]);
		Play.Run ("call MainMenuViewController.ShowRankingPanel");
		var top = menu.rankings.RankingPanels [1].GetComponentInChildren<TopThreeRanking> ();
		Assert.True (ServerFixture.Until (() => top.TopPlayersName.All (name => name.text != "")));
		Assert.Equal (leaders, top.TopPlayersName.Select (name => name.text));
		Assert.Equal (new[] { "300000", "200000", "100000" }, top.TopPlayersPoints.Select (text => text.text));
		Assert.DoesNotContain (top, Listeners ());
		PlayerRank own = menu.PlayerRankPrefabs [0];
		Assert.True (ServerFixture.Until (() => own.PlayerRanking.text == "# 2"));
		Assert.Equal ("200000", own.PlayerPoints.text);

		Play.Run ("call MainMenuViewController.ShowMonthlyFullRank");
		AssertList (menu.rankings.RankingPanels [2].GetComponent<PlayerRankingBanner> (), leaders);
		Play.Run ("call Rankings.ShowAllTimeRanking", "call MainMenuViewController.ShowAllTimeFullRanking");
		AssertList (menu.rankings.RankingPanels [4].GetComponent<PlayerRankingBanner> (), leaders);
		// Each row stops listening once its player has answered.
		Assert.True (ServerFixture.Until (() => !Listeners ().Any (l => l is PlayerInBannerRanking)));

		PlayerRankingBanner month = menu.rankings.RankingPanels [2].GetComponent<PlayerRankingBanner> ();
		int monthRows = month.playersList.Count;
		Play.Run ("call Rankings.ShowPreviousMonthRanking");
		var previous = menu.rankings.RankingPanels [5].GetComponentInChildren<TopThreeRanking> ();
		Assert.Contains (PlayerPrefs.GetString ("PreviousMonth").ToUpper (), previous.rankingTitle.text);
		// Nobody has points in the previous month, so the player's rank there fails; the month's own
		// rank and list keep what they show, and the all-time view, which shows no rank, shows none.
		Assert.True (ServerFixture.Until (() => menu.PlayerRankPrefabs [2].PlayerRanking.text == "-"));
		Assert.False (ServerFixture.Until (() => own.PlayerRanking.text != "# 2" || month.playersList.Count != monthRows
			|| menu.PlayerRankPrefabs [1].PlayerRanking.text != ""));

		// Back from the profile, the player opens the rankings and the month's list and steps back, a
		// frame apart: the list and the own rank both ask the player's place, and the list's answer,
		// read first, reaches both.
		Play.Run ("call MainMenuViewController.Profile");
		Assert.True (ServerFixture.Until (() => ProfileViewController.Instance?.points.text == "200000"));
		Play.Run ("call ProfileViewController.Back");
		menu = AccountTests.Reloaded (menu);
		Commands.Run ("call MainMenuViewController.ShowRankingPanel");
		foreach (string command in new[] { "call MainMenuViewController.ShowMonthlyFullRank", "call MainMenuViewController.Close" }) {
			Commands.Run (command);
			EngineLoop.RunFrames (1);
		}
		Thread.Sleep (2000);
		own = menu.PlayerRankPrefabs [0];
		Assert.True (ServerFixture.Until (() => own.PlayerRanking.text != ""));
		Assert.Equal ("# 2", own.PlayerRanking.text);
		Assert.Equal ("200000", own.PlayerPoints.text);
		AssertList (menu.rankings.RankingPanels [2].GetComponent<PlayerRankingBanner> (), leaders);

		// A visitor not logged in opens the all-time list, then the month's list, which falls back to
		// the month's top players: the all-time list keeps its own rows.
		MainMenuViewController guest = AccountTests.Menu ();
		Play.Run ("call MainMenuViewController.ShowRankingPanel");
		top = guest.rankings.RankingPanels [1].GetComponentInChildren<TopThreeRanking> ();
		Assert.True (ServerFixture.Until (() => top.TopPlayersName.All (name => name.text != "")));
		Play.Run ("call Rankings.ShowAllTimeRanking", "call MainMenuViewController.ShowAllTimeFullRanking");
		PlayerRankingBanner allTime = guest.rankings.RankingPanels [4].GetComponent<PlayerRankingBanner> ();
		AssertList (allTime, leaders);
		int rows = allTime.playersList.Count;
		Play.Run ("call MainMenuViewController.ShowMonthlyFullRank");
		AssertList (guest.rankings.RankingPanels [2].GetComponent<PlayerRankingBanner> (), leaders);
		Assert.Equal (rows, allTime.playersList.Count);
	}

	/// <summary>The objects whose methods the ranking and user services' events call.</summary>
	internal static UnityEngine.Object[] Listeners ()
	{
		return new object[] { ElvitroManager.tournamentServices, ElvitroManager.userServices }
			.SelectMany (service => service.GetType ().GetFields (BindingFlags.Instance | BindingFlags.NonPublic)
				.Select (field => field.GetValue (service) as Delegate).Where (handlers => handlers != null)
				.SelectMany (handlers => handlers.GetInvocationList ()))
			.Select (handler => handler.Target as UnityEngine.Object).Where (target => !ReferenceEquals (target, null)).ToArray ();
	}

	static void AssertList (PlayerRankingBanner list, string[] leaders)
	{
		Assert.True (ServerFixture.Until (() => list.playersList.Count >= 3 && list.playersList.Take (3).All (row => row.Name.text != "")));
		Assert.Equal (new[] { "# 1", "# 2", "# 3" }, list.playersList.Take (3).Select (row => row.Ranking.text));
		Assert.Equal (leaders, list.playersList.Take (3).Select (row => row.Name.text));
	}
}
