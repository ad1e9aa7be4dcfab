using System;
using UnityEngine;
using Widow.Ads;
using Xunit;

/// <summary>What the menu takes from the servers: the news, the portal link, the remote switches, the
/// version check, and the reachability probe.</summary>
public class RemoteTests : IDisposable
{
	public RemoteTests ()
	{
		ServerFixture.Up ();
	}

	public void Dispose ()
	{
		ServerFixture.Down ();
		// These variables are also cleared here, so they end up unset even when an assertion in
		// the version test fails before it clears them itself.
		Environment.SetEnvironmentVariable ("CLIENT_VERSION_REQUIRED", null);
		Environment.SetEnvironmentVariable ("CLIENT_VERSION_LATEST", null);
	}

	[Fact]
	public void TheNewsShowsAtStartTheButtonReplaysItAndThePortalLinkIsKept ()
	{
		AccountTests.Menu ();
		var news = Play.Find<NewsPopUp> ();
		// The text is already filled while the banner is still inactive. After the click, the test
		// also waits for the sprite, because the image arrives later than the text.
		Assert.False (news.BannerPopUp.activeSelf);
		Assert.Equal ("Nuevas mesas en línea: invitá a tus amigos a jugar.", news.Content.text);
		var button = Play.Find<WhatsNewButton> ().newsButton;
		Assert.True (button.interactable);
		button.onClick.Invoke ();
		Assert.True (ServerFixture.Until (() => news.BannerPopUp.activeSelf && news.bannerImage.sprite != null));

		// Printed captures Console output, so the link request is seen as a printed OpenURL line
		// rather than an opened browser.
		string printed = ServerFixture.Printed (() => Play.Run ("call MainMenuViewController.RedirectToTALBETIX"));
		Assert.Contains ("OpenURL http://portal.example/game/2", printed);
	}

	[Fact]
	public void TheAdSwitchesAndTheBuildSettingsAreStored ()
	{
		AccountTests.Menu ();
		// Both keys appear only after the server answers, so the test polls until they exist
		// before reading the four flags.
		Assert.True (ServerFixture.Until (() => PlayerPrefs.HasKey ("FirstTimeFNAService") && PlayerPrefs.HasKey (Ads.ADS_CONFIGURATION_JSON)));
		foreach (string flag in new[] { FNAService.FNA_INGAME, FNAService.FNA_PERFIL, FNAService.FNA_RANKING, FNAService.FNA_PLAY })
			Assert.Equal (1, PlayerPrefs.GetInt (flag));
		Assert.Contains ("\"placementId\":\"AfterGameVideo\"", PlayerPrefs.GetString (Ads.ADS_CONFIGURATION_JSON));
	}

	[Fact]
	public void AnOlderVersionMustOrMayUpdate ()
	{
		// A required version is set before the game starts. The alert that follows must have no
		// close button, unlike the optional update in the second half.
		Environment.SetEnvironmentVariable ("CLIENT_VERSION_REQUIRED", "2.0");
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		AlertViewController alert = AlertViewController.Instance;
		Assert.True (ServerFixture.Until (() => alert.updatePopUp.activeSelf));
		Assert.Equal ("Tenés que actualizar el juego para jugar en línea", alert.updatePopUpText.text);
		Assert.False (alert.closeButton.activeSelf);

		// Only the latest version is set now. After the restart the alert is looked up again
		// rather than reusing the earlier reference.
		Environment.SetEnvironmentVariable ("CLIENT_VERSION_REQUIRED", null);
		Environment.SetEnvironmentVariable ("CLIENT_VERSION_LATEST", "2.0");
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		alert = AlertViewController.Instance;
		Assert.True (ServerFixture.Until (() => alert.updatePopUp.activeSelf));
		Assert.Equal ("Hay una nueva versión disponible", alert.updatePopUpText.text);
		Assert.True (alert.closeButton.activeSelf);
	}

	[Fact]
	public void WithoutTheServerTheNetworkButtonsSayThereIsNoInternet ()
	{
		ServerFixture.Down ();
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load", "call MainMenuViewController.Profile");
		var login = Play.Find<LoginMethodViewController> ();
		Assert.Equal ("Necesitás conexión a internet para ver tu perfil", login.errorText.text);
		Play.Run ("key Escape", "call MainMenuViewController.ShowRankingPanel");
		Assert.Equal ("Necesitás conexión a internet para ver el ranking", login.errorText.text);
		Assert.False (MainMenuViewController.Instance.Ranking.activeSelf);

		ServerFixture.Up ();
		// The same press now opens the ranking, so reachability is checked again after the earlier
		// failure rather than fixed at start.
		Play.Run ("key Escape", "call MainMenuViewController.ShowRankingPanel");
		Assert.True (MainMenuViewController.Instance.Ranking.activeSelf);
		Assert.False (login.errorPanel.activeSelf);
	}
}
