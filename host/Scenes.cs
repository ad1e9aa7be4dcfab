// The scene builders: one per scene the game loads. Each creates the real components the saved
// scene held and sets what the inspector set; the engine stand-in fills every other serialized
// reference. Builders hold no game logic.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
	public static void Register ()
	{
		SceneManager.RegisterBuilder ("Splash", 0, Splash);
		SceneManager.RegisterBuilder ("Menu", 1, Menu);
		SceneManager.RegisterBuilder ("GameOptions", 2, GameOptions);
		SceneManager.RegisterBuilder ("Map", 3, Map);
		SceneManager.RegisterBuilder ("Profile", 4, Profile);
		SceneManager.RegisterBuilder ("OnlineOptions", 5, OnlineOptions);
	}

	/// <summary>A new scene object carrying the given components, the first one named after it.</summary>
	public static GameObject Add (string name, params Type[] components)
	{
		var go = new GameObject (name);
		foreach (Type type in components)
			go.AddComponent (type);
		return go;
	}

	public static T Add<T> (string tag = null) where T : Component
	{
		GameObject go = Add (typeof(T).Name, typeof(T));
		if (tag != null)
			go.tag = tag;
		return go.GetComponent<T> ();
	}

	/// <summary>Sets each named GameObject field of the component to a new child that starts hidden.</summary>
	public static void Hidden (Component owner, params string[] fields)
	{
		foreach (string field in fields)
			owner.GetType ().GetField (field).SetValue (owner, Node (owner.gameObject, field, false));
	}

	/// <summary>Sets each named component field of the owner to a new one on a child of the given panel.</summary>
	public static void Inside (GameObject panel, Component owner, params string[] fields)
	{
		foreach (string field in fields) {
			var info = owner.GetType ().GetField (field);
			info.SetValue (owner, Node (panel, field).AddComponent (info.FieldType));
		}
	}

	/// <summary>A button whose onClick the inspector wired to the given method.</summary>
	public static Button Button (GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
	{
		return Press (parent, name, onClick);
	}

	/// <summary>The native ad popup: everything but the component sits on its background.</summary>
	public static GameObject NativeAdPopUp ()
	{
		GameObject go = Add ("NativeAdPopUp", typeof(NativeAdGui));
		var gui = go.GetComponent<NativeAdGui> ();
		gui.background = Node (go, "background");
		Inside (gui.background, gui, "title", "socialContext", "coverImage", "iconImage", "callToAction", "callToActionButton", "closeButton");
		return go;
	}

	static void Splash ()
	{
		Add<LoadMainMenuAfterSplash> ();
	}

	static void Menu ()
	{
		Add<FocusController> ();
		Add<Online> ();
		Add<PublicityController> ();
		Add<NativeAdManager> ().popUpPrefab = EngineLoop.MakePrefab (NativeAdPopUp ());
		Add<PushNotificationManager> ();
		Add<AnalyticsTracker> ("Analytics");
		Add<StoreController> ();
		Add<UnibillInitializer> ();
		Add<AlertViewController> ();
		Add<MiniAlertViewController> ();
		Achievements (Add<AchievementManager> ("AchievementManager"));
		Add<AudioManager> ("SoundManager");
		Add<WhatsNewButton> ();
		Add ("Version", typeof(Text), typeof(VersionDisplay));
		News (Add<NewsPopUp> ());
		var alert = AlertViewController.Instance;
		Hidden (alert, "alertObject", "darkBG", "updatePopUp");
		Inside (alert.alertObject, alert, "label", "icon", "victory", "optionalButton");
		Inside (alert.updatePopUp, alert, "updatePopUpText");

		var login = Add<LoginMethodViewController> ();
		Hidden (login, "loginMethodPanel", "registerPanel", "successfullRegisterPanel", "resetPasswordPanel", "errorPanel", "successPanel", "rejoinMatchPanel");
		Button (login.rejoinMatchPanel, "RejoinMatch", login.RejoinMatch);
		Button (login.rejoinMatchPanel, "QuitMatch", login.QuitMatch);

		var rankings = Add<Rankings> ();
		rankings.gameObject.SetActive (false);

		var menu = Add<MainMenuViewController> ();
		menu.Ranking = rankings.gameObject;
		Hidden (menu, "darkBG", "popUp", "soundPanel", "RankingPopUPPanel", "spinner", "logged", "subscriptionPanel", "VIPRibbon", "PremiumLogo", "Ad", "RankingDarkBG");
		Inside (menu.RankingPopUPPanel, menu, "DontShowRankingPopUPAgain");
		Inside (menu.soundPanel, menu, "showDiceToggle");
		Volumes (menu.soundPanel);
		menu.NativeAdPopInGameSelection = NativeAdPopUp ().GetComponent<NativeAdGui> ();
		menu.NativeAdPopInGameSelection.transform.SetParent (menu.popUp.transform);
		menu.NativeAdPopInGameSelection.background.SetActive (false);
		GameObject main = new GameObject ("MainButtons");
		Button (main, "Play", menu.Play);
		Button (main, "Ranking", menu.ShowRankingPanel);
		Button (main, "Sound", menu.ShowSoundPanel);
		Button (menu.popUp, "PlayOffline", menu.PlayOffline);
		Button (menu.popUp, "PlayOnline", menu.PlayOnline);
		Button (menu.soundPanel, "CloseSound", menu.HideSoundPanel);
		Account (login, menu, main);
		RankingPanels (rankings, menu);
		var upselling = Add<MainMenuUpsellingController> ();
		menu.PremiumButton = Button (main, "Premium", upselling.ShowUpselling).gameObject;
		menu.restorePurchasesButton = Button (main, "RestorePurchases", menu.RestorePurchases).gameObject;
		// The upsell popups: premium (with a way on to the subscriptions) and the three subscriptions.
		Hidden (upselling, "upselling", "subscriptionUpselling");
		upselling.subscriptionPanel = menu.subscriptionPanel;
		upselling.premiumPanel = new GameObject ("premiumPanel");
		upselling.premiumPanel.transform.SetParent (upselling.upselling.transform);
		Button (upselling.premiumPanel, "BuyPremium", () => upselling.purchase ("premium"));
		Button (upselling.upselling, "Subscriptions", upselling.ShowSubscriptionUpselling);
		Button (upselling.upselling, "CloseUpselling", () => upselling.upselling.SetActive (false));
		Button (upselling.subscriptionUpselling, "BuyMonthly", () => upselling.purchase ("subscription_mensual"));
		Button (upselling.subscriptionUpselling, "BuyQuarterly", () => upselling.purchase ("subscription_trimestrial"));
		Button (upselling.subscriptionUpselling, "BuyAnnual", () => upselling.purchase ("subscription_annual"));
		Button (upselling.subscriptionUpselling, "CloseSubscriptions", () => upselling.subscriptionUpselling.SetActive (false));
		// The requests for the build's ads configuration and the remote ad switches; they wake after
		// the menu, whose first start after installing wipes PlayerPrefs.
		Add<WebConnector> ();
		Add<GetElvitroValues> ();
		Add<FNAService> ();
		menu.PopUPsToClose = new[] { menu.popUp, menu.soundPanel, menu.RankingPopUPPanel, login.errorPanel, login.loginMethodPanel, login.registerPanel, login.resetPasswordPanel, login.successfullRegisterPanel, login.successPanel, menu.subscriptionPanel, menu.Ad, upselling.upselling, upselling.subscriptionUpselling };
	}
}
