using System;
using System.Globalization;
using System.Collections.Generic;
using DorvaVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The store: billing start-up, purchases (unpaid, and paid only by a test's own call), restore, premium flags, upsells.</summary>
public class StoreTests
{
	static MainMenuViewController Menu ()
	{
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		return Play.Find<MainMenuViewController> ();
	}

	static void WithServer (Action action)
	{
		ServerFixture.Up ();
		try {
			action ();
		} finally {
			ServerFixture.Down ();
		}
	}

	/// <summary>Runs the action with the billing stand-in answering paid.</summary>
	static void Paid (Action action)
	{
		Unibiller.TestAnswerPaid = true;
		try {
			action ();
		} finally {
			Unibiller.TestAnswerPaid = false;
		}
	}

	[Fact]
	public void MenuShowsPremiumAndRestoreOnlyOnceBillingIsReady ()
	{
		// The flag starts true, so the assertion also fails if onBillerReady never fires during
		// Menu.
		bool shownBeforeReady = true;
		Action<UnibillState> probe = state => {
			var m = MainMenuViewController.Instance;
			shownBeforeReady = m.PremiumButton.activeSelf || m.restorePurchasesButton.activeSelf;
		};
		// The probe is on a static event, so it is removed in finally. Otherwise it would keep
		// running in later tests.
		Unibiller.onBillerReady += probe;
		MainMenuViewController menu;
		try {
			menu = Menu ();
		} finally {
			Unibiller.onBillerReady -= probe;
		}
		Assert.False (shownBeforeReady);
		Assert.True (UnibillInitializer.IsReady ());
		Assert.True (menu.PremiumButton.activeSelf);
		Assert.True (menu.restorePurchasesButton.activeSelf);
	}

	[Fact]
	public void UnpaidPurchaseShowsTheFailurePopup ()
	{
		Menu ();
		Play.Run ("call MainMenuUpsellingController.ShowUpselling");
		var upselling = Play.Find<MainMenuUpsellingController> ();
		Assert.True (upselling.upselling.activeSelf);

		// The analytics click is printed even though billing then fails. The upsell closes and the
		// login controller's error panel shows the failure.
		string printed = ServerFixture.Printed (() => Play.Run ("call MainMenuUpsellingController.purchase premium"));
		Assert.Contains ("GoogleAnalytics hit: EVENT category=Shopping action=Click label=Premium", printed);
		Assert.False (upselling.upselling.activeSelf);
		var login = Play.Find<LoginMethodViewController> ();
		Assert.True (login.errorPanel.activeSelf);
		Assert.Equal ("Error en la compra", login.errorPanelTitle.text);
		Assert.Equal ("No se pudo completar la compra", login.errorText.text);
		Assert.False (Premium.HasPremium ());
		Assert.True (Play.Find<MainMenuViewController> ().PremiumButton.activeSelf);
	}

	[Fact]
	public void PaidPremiumSetsTheStoreFlagAndOpensTheGates ()
	{
		var menu = Menu ();
		// Printed wraps Paid, so output written during the paid purchase, including the business
		// event, is captured.
		string printed = ServerFixture.Printed (() => Paid (() => Play.Run ("call MainMenuUpsellingController.purchase premium")));
		Assert.Equal (1, PlayerPrefs.GetInt (Premium.STORE_PREMIUM_FLAG));
		Assert.Contains ("GameAnalytics - Business event: currency=USD, amount=0, itemType=NonConsumable, itemId=" + StoreController.PREMIUM_ID, printed);
		Assert.True (Play.Find<LoginMethodViewController> ().successPanel.activeSelf);
		Assert.False (menu.PremiumButton.activeSelf);
		Assert.True (menu.PremiumLogo.activeSelf);
		// Premium must switch off both ad checks, the publicity controller's and the ads module's.
		Assert.False (PublicityController.Instance.UseAds ());
		Assert.False (Widow.Ads.Ads.instance.ShouldShowAd);

		// The offline options: turn and rotation unlocked, no locks on the seats.
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline");
		var options = Play.Find<OfflineGameOptionsViewController> ();
		// After premium, the offline options start unrestricted: both mode buttons are usable and
		// no seat restriction button is shown.
		Assert.True (options.classicMode.interactable);
		Assert.True (options.rotationMode.interactable);
		Assert.False (options.restricted);
		Assert.All (options.restrictionButtons, b => Assert.False (b.gameObject.activeSelf));
	}

	[Fact]
	public void PaidSubscriptionSetsItsExpiryAMonthOn ()
	{
		var menu = Menu ();
		Paid (() => Play.Run ("call MainMenuUpsellingController.purchase subscription_mensual"));
		// Both dates are stored as Unix timestamp strings. Purchase must be within the last five
		// minutes, and expiry one calendar month after it, within a second.
		DateTime purchase = DateHelper.UnixTimeStampToDateTime (double.Parse (PlayerPrefs.GetString ("PurchaseDate")));
		DateTime expiry = DateHelper.UnixTimeStampToDateTime (double.Parse (PlayerPrefs.GetString (Premium.EXPIRATION_DATE)));
		Assert.InRange ((DateTime.UtcNow - purchase).TotalMinutes, 0, 5);
		Assert.Equal (purchase.AddMonths (1), expiry, TimeSpan.FromSeconds (1));
		Assert.Equal (StoreController.SUBSCRIPTION_MENSUAL_ID, PlayerPrefs.GetString ("SubscriptionId"));
		Assert.StartsWith ("test-token-", PlayerPrefs.GetString ("Token"));
		Assert.True (Premium.HasSubscription ());
		Assert.True (menu.VIPRibbon.activeSelf);
	}

	[Fact]
	public void RestorePurchasesRefreshesTheMenu ()
	{
		var menu = Menu ();
		// The subscription flag is set by hand. After the restore, the menu must show the VIP
		// ribbon and hide the premium button.
		PlayerPrefs.SetInt (Premium.S_FLAG, 1);
		string printed = ServerFixture.Printed (() => Play.Run ("call MainMenuViewController.RestorePurchases"));
		Assert.Contains ("BILLY RESTORED TRANSACTIONS True", printed);
		Assert.False (StoreController.Instance.showSuccessPopup);
		Assert.True (menu.VIPRibbon.activeSelf);
		Assert.False (menu.PremiumButton.activeSelf);
	}

	[Fact]
	public void LoginTakesPremiumFromTheServerWhichGrantsNone ()
	{
		WithServer (() => {
			AccountTests.Menu ();
			string email = AccountTests.Register ();
			// A local subscription flag with an expiry 30 days ahead makes HasPremium true before
			// login. Logging in must then remove the flag, because the server's answer grants no
			// premium.
			PlayerPrefs.SetInt (Premium.S_FLAG, 1);
			PlayerPrefs.SetString (Premium.S_EXPIRATION_DATE, Stamp (30));
			Assert.True (Premium.HasPremium ());
			var menu = AccountTests.LogIn (email);
			Assert.False (PlayerPrefs.HasKey (Premium.S_FLAG));
			Assert.False (Premium.HasPremium ());
			Assert.True (menu.PremiumButton.activeSelf);
		});
	}

	[Fact]
	public void PaidSubscriptionIsPushedToTheServer ()
	{
		WithServer (() => {
			AccountTests.Menu ();
			AccountTests.LogIn (AccountTests.Register ());
			Paid (() => Play.Run ("call MainMenuUpsellingController.purchase subscription_trimestrial"));
			List<Subscription> stored = null;
			// The handler is attached before the request so its answer cannot be missed. The test
			// then polls until it fires.
			ElvitroManager.userServices.onCurrentSubscriptionSuccess += list => stored = list;
			ElvitroManager.userServices.CurrentSubscription (PlayerPrefs.GetString ("PlayerID"));
			Assert.True (ServerFixture.Until (() => stored != null));
			Subscription s = Assert.Single (stored);
			// The quarterly product is stored as 3MONTHS with the token from the purchase, and is
			// not active.
			Assert.Equal ("3MONTHS", s.duration);
			Assert.Equal (PlayerPrefs.GetString ("Token"), s.token);
			Assert.False (s.active);
		});
	}

	/// <summary>Carrier billing: no screen calls it; the README runs this test to show it.</summary>
	[Fact]
	public void CarrierBillingAsksTheBillingServerWhichConfirmsNothing ()
	{
		WithServer (() => {
			var billing = new CarrierBillingPersonal ();
			Assert.Equal ("OK", billing.initialize ("install-1"));
			Assert.Equal ("\"\"", billing.getAni ());
			int success;
			Assert.Equal ("OK", billing.suscribePersonal ("install-1", out success));
			Assert.Equal (0, success);
			billing.checkPinPersonal ("install-1", "1234", out success);
			Assert.Equal (0, success);
			billing.discardPinPersonal ("install-1", "1234", out success);
			Assert.Equal (1, success);
		});
	}

	[Fact]
	public void LogoutClearsPremiumFromTheServer ()
	{
		var menu = Menu ();
		// Both premium flags are set. CloseSession must clear them, so HasPremium turns false and
		// the button shows again.
		PlayerPrefs.SetInt (Premium.PREMIUM_FLAG, 1);
		PlayerPrefs.SetInt (Premium.S_FLAG, 1);
		Play.Run ("call MainMenuViewController.CloseSession");
		Assert.False (Premium.HasPremium ());
		Assert.True (menu.PremiumButton.activeSelf);
	}

	[Fact]
	public void LockedOfflineOptionOpensTheUpsellWhosePurchaseFails ()
	{
		Menu ();
		// Clicking the rotation option without premium opens the upsell. Its unpaid purchase
		// closes it and shows the alert.
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline", "call OfflineGameOptionsViewController.OnChangeRotationTypeClick");
		var upselling = Play.Find<UpsellingController> ();
		Assert.True (upselling.upselling.activeSelf);
		Play.Run ("call UpsellingController.purchase premium");
		Assert.False (upselling.upselling.activeSelf);
		Assert.True (upselling.alertPopup.activeSelf);
		Assert.Equal ("No se pudo completar la compra", upselling.alertContent.text);
	}

	[Fact]
	public void EveryFourthInGamePublicityCallOpensTheUpsell ()
	{
		Menu ();
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOffline", "call OfflineGameOptionsViewController.StartGame");
		Assert.Equal ("Map", SceneManager.GetActiveScene ().name);
		GameObject popup = Play.Find<InGameUpsellingController> ().upselling;
		Action call = () => PublicityController.Instance.ShowPublicity (true, PlacementsEnum.IN_GAME, PublicityController.IN_GAME_AD);
		// The count is kept across matches: call until it opens once, then count afresh.
		for (int i = 0; i < 4 && !popup.activeSelf; i++)
			call ();
		Assert.True (popup.activeSelf);
		popup.SetActive (false);
		// After one opening, the next three calls leave it closed and the fourth opens it, so it
		// opens on every fourth call.
		for (int i = 0; i < 3; i++)
			call ();
		Assert.False (popup.activeSelf);
		call ();
		Assert.True (popup.activeSelf);
	}

	/// <summary>The lobby's room creation (the OnlineOptions scene has no builder yet: its two components here).</summary>
	[Fact]
	public void RoomCreationUpsellsWithoutPremiumAndOpensWithIt ()
	{
		Play.Start ();
		// The Lobby is assembled from these components alone. The room controller is given the
		// upsell by hand, and the named children start hidden.
		SceneManager.RegisterBuilder ("Lobby", 90, () => {
			Scenes.Add<StoreController> ();
			var upsell = Scenes.Add<OnlineUpsellingController> ();
			Scenes.Hidden (upsell, "upselling", "QuickMatchPopUp", "subscriptionUpselling", "alertPopup");
			var room = Scenes.Add<CreateRoomViewController> ();
			room.onlineUpsellingController = upsell;
			Scenes.Hidden (room, "createRoomPanel");
		});
		SceneManager.LoadScene ("Lobby");
		// One second of engine time lets the loaded scene's components start before they are used.
		EngineLoop.RunFor (1f);
		var create = Play.Find<CreateRoomViewController> ();
		var upselling = Play.Find<OnlineUpsellingController> ();

		// Without premium, Show opens the upsell instead of the room panel, and an unpaid purchase
		// shows the failure alert.
		create.Show ();
		Assert.True (upselling.upselling.activeSelf);
		Assert.False (create.createRoomPanel.activeSelf);
		upselling.purchase ("premium");
		Assert.True (upselling.alertPopup.activeSelf);
		Assert.Equal ("No se pudo completar la compra", upselling.alertContent.text);

		// Once a paid purchase succeeds, the same Show opens the room panel.
		Paid (() => upselling.purchase ("premium"));
		Assert.Equal ("¡Gracias por tu compra!", upselling.alertContent.text);
		create.Show ();
		Assert.True (create.createRoomPanel.activeSelf);
	}

	static string Stamp (double days)
	{
		// The invariant culture keeps a '.' decimal separator whatever the machine's locale. For
		// example, Stamp(30) is the timestamp 30 days from now.
		return DateHelper.DateTimeToUnixTimestamp (DateTime.UtcNow.AddDays (days)).ToString (CultureInfo.InvariantCulture);
	}

	/// <summary>Each flag and date alone (and S with its date): "key=value;..."; a value "+N"/"-N" is a date N days on.</summary>
	[Theory]
	[InlineData ("", false, false)]
	[InlineData ("Pr=1", true, false)]
	[InlineData ("Pr=0", false, false)]
	[InlineData ("Old_TEG_Premium-User-Android=1", true, false)]
	[InlineData ("StorePremiumFlag=1", true, false)]
	[InlineData ("StorePremiumFlag=0", false, false)]
	[InlineData ("Exp=+1", true, true)]
	[InlineData ("Exp=-1", false, false)]
	[InlineData ("Exp=x", false, false)]
	[InlineData ("S=1", true, true)]
	[InlineData ("S=1;S_Exp=+1", true, true)]
	[InlineData ("S=1;S_Exp=-1", false, false)]
	[InlineData ("S=1;S_Exp=x", true, true)]
	[InlineData ("S_Exp=+1", false, false)]
	public void PremiumRules (string prefs, bool premium, bool subscription)
	{
		Play.Start ();
		// "+N"/"-N" become timestamps N days away, keys ending in Exp keep the raw text, and other
		// values are stored as ints. For example, "S=1;S_Exp=-1" stores 1 and yesterday's stamp,
		// which the table expects to give neither premium nor a subscription. In the table, an
		// unreadable S_Exp leaves S=1 counting, but an unreadable Exp grants nothing.
		foreach (string pair in prefs.Split (';', StringSplitOptions.RemoveEmptyEntries)) {
			string[] kv = pair.Split ('=');
			if (kv [1].StartsWith ("+") || kv [1].StartsWith ("-"))
				PlayerPrefs.SetString (kv [0], Stamp (double.Parse (kv [1], CultureInfo.InvariantCulture)));
			else if (kv [0].EndsWith ("Exp"))
				PlayerPrefs.SetString (kv [0], kv [1]);
			else
				PlayerPrefs.SetInt (kv [0], int.Parse (kv [1]));
		}
		Assert.Equal (premium, Premium.HasPremium ());
		Assert.Equal (subscription, Premium.HasSubscription ());
	}
}
