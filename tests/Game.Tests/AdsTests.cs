using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Widow.Ads;
using Xunit;

/// <summary>Native ads, video ads and their caps, analytics and the push reminders.</summary>
public class AdsTests
{
	static void Menu ()
	{
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
	}

	[Fact]
	public void NativeAdIsPreloadedClosedAndRequestedAgainOnlyAfterTheThrottle ()
	{
		string printed = ServerFixture.Printed (Menu);
		// The menu preloads the default placement; the Audience Network stand-in fills none.
		Assert.Contains ("AudienceNetwork: no ad for placement YOUR_FACEBOOK_APP_ID_YOUR_DEFAULT_PLACEMENT_ID (no fill)", printed);
		NativeAdManager ads = NativeAdManager.instance;
		Assert.False (ads.Preload (PlacementsEnum.DEFAULT));
		Assert.False (ads.IsAvailable (PlacementsEnum.DEFAULT));
		PublicityController.Instance.ShowPublicity (true, PlacementsEnum.DEFAULT, PublicityController.LOADING_SCREEN);
		Assert.False (ads.popUps [PlacementsEnum.DEFAULT].background.activeSelf);

		// Its popup's close button disposes it; a new request waits out the 16 s since the last one.
		ads.popUps [PlacementsEnum.DEFAULT].closeButton.onClick.Invoke ();
		Assert.True (ads.Preload (PlacementsEnum.DEFAULT));
		Assert.True (ads.Preload (PlacementsEnum.DEFAULT));
		Play.Run ("wait 16");
		Assert.True (ads.Preload (PlacementsEnum.DEFAULT));
		Assert.False (ads.Preload (PlacementsEnum.DEFAULT));

		// Closed before the stand-in answers, that ad waits no more; the next one is not filled, so none waits.
		ads.popUps [PlacementsEnum.DEFAULT].closeButton.onClick.Invoke ();
		Play.Run ("wait 16");
		Assert.True (ads.Preload (PlacementsEnum.DEFAULT));
		Play.Run ("wait 1");
		Assert.True (ads.AdWasShow (PlacementsEnum.DEFAULT));
	}

	[Fact]
	public void HoldingThePlayerForTheOfflineAdLetsGoOnceItIsNotFilled ()
	{
		Menu ();
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline");
		// The options' ad was not filled; holding the player for it, as Back does, shows the spinner only a moment.
		NativeAdManager.instance.HoldPlayerShow (PlacementsEnum.OFFLINE, "Offline Match Config");
		Play.Run ("wait 1");
		Assert.False (NativeAdManager.instance.spinner.activeSelf);
	}

	[Fact]
	public void NativeAdsNeedTheirSwitchAndNoPremium ()
	{
		const string offline = "YOUR_OFFLINE_PLACEMENT_ID";
		Func<string> options = () => ServerFixture.Printed (() => Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline"));
		Menu ();
		Assert.Contains (offline, options ());

		// Back waits for no ad (none was filled) and the options open again with the switch off.
		Play.Run ("call OfflineGameOptionsViewController.Back");
		Assert.Equal ("Menu", SceneManager.GetActiveScene ().name);
		PlayerPrefs.DeleteKey (FNAService.FNA_OFFLINE);
		Assert.DoesNotContain (offline, options ());

		Menu ();
		PlayerPrefs.SetInt (Premium.STORE_PREMIUM_FLAG, 1);
		Assert.DoesNotContain (offline, options ());
	}

	const string Config = "{\"videoAdPlacements\":[" +
		"{\"placementId\":\"BeforeGameVideo\",\"show\":true,\"frequencyCap\":{\"sessionReset\":false,\"mode\":1,\"seconds\":0,\"requests\":1},\"adNetworkPriority\":[{\"adNetwork\":\"AudienceNetwork\"}]}," +
		"{\"placementId\":\"AfterGameVideo\",\"show\":true,\"frequencyCap\":{\"sessionReset\":false,\"mode\":0,\"seconds\":60,\"requests\":0},\"adNetworkPriority\":[{\"adNetwork\":\"AudienceNetwork\"}]}]," +
		"\"videoRewardAdPlacements\":[],\"bannerAdPlacements\":[]}";

	[Fact]
	public void VideosBeforeAndAfterAGameFollowTheirCapsAndGoOnWithoutAVideo ()
	{
		Menu ();
		PlayerPrefs.SetString (Ads.ADS_CONFIGURATION_JSON, Config);
		string before = ServerFixture.Printed (() => Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline", "call OfflineGameOptionsViewController.StartGame"));
		Assert.Contains ("Ads - No video available for BeforeGameVideo.", before);
		Assert.Equal ("Map", SceneManager.GetActiveScene ().name);

		// The after-game video is due once 60 s of play have passed.
		string early = ServerFixture.Printed (() => Play.Run ("call GameViewController.QuitWithoutSaving"));
		Assert.Contains ("Ads - Video placement AfterGameVideo is not due.", early);
		Assert.Equal ("Menu", SceneManager.GetActiveScene ().name);
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline", "call OfflineGameOptionsViewController.StartGame", "wait 60");
		string late = ServerFixture.Printed (() => Play.Run ("call GameViewController.QuitWithoutSaving"));
		Assert.Contains ("Ads - No video available for AfterGameVideo.", late);
		Assert.Equal ("Menu", SceneManager.GetActiveScene ().name);
		Assert.InRange (PlayerPrefs.GetFloat (Ads.TOTAL_PLAYED_TIME), 60f, 80f);
	}

	/// <summary>
	/// A script over total played time: "tN" sets it to N s, "s" starts a new session (the rule is
	/// built again), "T"/"F" is what the next check must answer. Seconds 10, requests 3.
	/// </summary>
	static void Script (string script, Func<object> build, Func<object, bool> check)
	{
		object rule = build ();
		foreach (string step in script.Split (' ')) {
			if (step [0] == 't')
				PlayerPrefs.SetFloat (Ads.TOTAL_PLAYED_TIME, float.Parse (step.Substring (1)));
			else if (step == "s")
				rule = build ();
			else
				Assert.True ((step == "T") == check (rule), "step " + step + " of " + script);
		}
	}

	[Theory]
	[InlineData (0, false, "F t5 F t10 T t15 F t20 T")]
	[InlineData (0, true, "t100 s F t109 F t110 T t115 F")]
	[InlineData (1, false, "F F T F s F T")]
	[InlineData (1, true, "F F s F F T")]
	[InlineData (2, false, "F F t10 T t20 F F T")]
	[InlineData (3, false, "F F T t10 T F")]
	[InlineData (9, false, "F t100 F")]
	public void VideoFrequencyCapModes (int mode, bool sessionReset, string script)
	{
		Play.Start ();
		var json = new JSONObject ("{\"sessionReset\":" + sessionReset.ToString ().ToLower () + ",\"mode\":" + mode + ",\"seconds\":10,\"requests\":3}");
		Script (script, () => new VideoFrequencyCap ("P", json), cap => ((VideoFrequencyCap)cap).IsAvailable ());
	}

	/// <summary>The first ad's rule, sessions 1, requests 2, seconds 10; once passed, the frequency cap takes over.</summary>
	[Theory]
	[InlineData (0, "F t10 T")]
	[InlineData (1, "F T")]
	[InlineData (2, "F F s T")]
	[InlineData (3, "F t10 F s T")]
	[InlineData (4, "F F s T")]
	[InlineData (5, "F s T")]
	[InlineData (6, "F s T")]
	public void VideoInitialAdModes (int mode, string script)
	{
		Play.Start ();
		var json = new JSONObject ("{\"mode\":" + mode + ",\"seconds\":10,\"requests\":2,\"sessions\":1}");
		VideoInitialAd last = null;
		Script (script, () => last = new VideoInitialAd ("P", json), ad => ((VideoInitialAd)ad).IsAvailable ());
		Assert.False (last.IsFirstAd ());
	}

	[Fact]
	public void VideoRewardCapKeepsTheGapAndTheDailyLimit ()
	{
		Play.Start ();
		var json = new JSONObject ("{\"dailyLimit\":2,\"timeBetweenAds\":10}");
		Script ("t5 F t11 T t15 F t22 T t40 F", () => new VideoRewardFrequencyCap ("P", json), cap => ((VideoRewardFrequencyCap)cap).IsAvailable ());
	}

	[Fact]
	public void PurchaseStartReachesEveryAnalyticsProvider ()
	{
		Menu ();
		string printed = ServerFixture.Printed (() => Play.Run ("call MainMenuUpsellingController.purchase subscription_annual"));
		string id = StoreController.SUBSCRIPTION_ANNUAL_ID;
		Assert.Contains ("GoogleAnalytics hit: EVENT category=Shopping action=Click label=Subscripcion_anual userId=", printed);
		Assert.Contains ("Facebook app event: fb_mobile_initiated_checkout value=0 {\"ItemName\":\"" + id + "\"", printed);
		Assert.Contains ("ZENVOBEX - PurchaseStart: ItemName=" + id + ", ItemID=" + id + ", Currency=USD, ItemAmount=0", printed);
		Assert.Contains ("GameAnalytics - PurchaseStart: ItemName=" + id, printed);
	}

	[Fact]
	public void AnEventSentAsAnalyticsIsCreatedReachesTheOneInstance ()
	{
		int created = 0;
		// Without the instance in place the handler would build another one and so on; the count stops it.
		Widow.Analytics.Analytics.OnAnalyticsInstanceCreatedAction launch = () => {
			if (created++ == 0)
				Widow.Analytics.Analytics.AppLaunch ();
		};
		// A fresh start of the app, whose splash creates the instance.
		typeof(Widow.Analytics.Analytics).GetField ("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
		Widow.Analytics.Analytics.onAnalyticsInstanceCreated += launch;
		try {
			Play.Start ();
		} finally {
			Widow.Analytics.Analytics.onAnalyticsInstanceCreated -= launch;
		}
		Assert.Equal (1, created);
	}

	[Fact]
	public void MenuSchedulesThePushRemindersOnce ()
	{
		string first = ServerFixture.Printed (Menu);
		Assert.Equal (new long[] { 259200, 604800, 1296000, 2592000 }, LocalNotification.Scheduled.Select (n => n.DelaySeconds));
		Assert.Equal ("Tus ejércitos te esperan", LocalNotification.Scheduled [0].Message);
		Assert.Equal (4, first.Split ("LocalNotification:").Length - 1);
		// The manager also asks its push server (a placeholder address that no request can reach here).
		Assert.Contains ("Couldn't check for new pushes: <url> malformed", first);

		string again = ServerFixture.Printed (() => Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline", "call OfflineGameOptionsViewController.Back"));
		Assert.Equal ("Menu", SceneManager.GetActiveScene ().name);
		Assert.DoesNotContain ("LocalNotification:", again);

		// A batch in the push server's answer is scheduled with its own text.
		var answer = new JSONObject ("{\"version\":2,\"pushNotifications\":[{\"title\":\"Torneo\",\"content\":\"Nuevo torneo\",\"secondsToPush\":3600}]}");
		PushNotificationManager.instance.ScheduleNotifications (PushNotification.CreatePushListFromJson (answer ["pushNotifications"]));
		Assert.Equal ("Torneo - Nuevo torneo", LocalNotification.Scheduled.Last ().Title + " - " + LocalNotification.Scheduled.Last ().Message);
	}
}
