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
		foreach (string field in fields) {
			var go = new GameObject (field);
			go.transform.SetParent (owner.transform);
			go.SetActive (false);
			owner.GetType ().GetField (field).SetValue (owner, go);
		}
	}

	/// <summary>Sets each named component field of the owner to a new one on a child of the given panel.</summary>
	public static void Inside (GameObject panel, Component owner, params string[] fields)
	{
		foreach (string field in fields) {
			var info = owner.GetType ().GetField (field);
			var go = new GameObject (field);
			go.transform.SetParent (panel.transform);
			info.SetValue (owner, go.AddComponent (info.FieldType));
		}
	}

	/// <summary>A button whose onClick the inspector wired to the given method.</summary>
	public static Button Button (GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
	{
		var go = new GameObject (name);
		go.transform.SetParent (parent.transform);
		var button = go.AddComponent<Button> ();
		button.onClick.AddListener (onClick);
		return button;
	}

	/// <summary>The native ad popup: everything but the component sits on its background.</summary>
	public static GameObject NativeAdPopUp ()
	{
		GameObject go = Add ("NativeAdPopUp", typeof(NativeAdGui));
		var gui = go.GetComponent<NativeAdGui> ();
		gui.background = new GameObject ("background");
		gui.background.transform.SetParent (go.transform);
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
		Add<StoreController> ();
		Add<UnibillInitializer> ();
		Add<AlertViewController> ();
		Add<MiniAlertViewController> ();
		Add<AchievementManager> ("AchievementManager");
		Add<AudioManager> ("SoundManager");
		Add<WhatsNewButton> ();
		Add ("Version", typeof(Text), typeof(VersionDisplay));
		Hidden (Add<NewsPopUp> (), "BannerPopUp", "FullPopUp", "DarkBackGround", "UiLayout");
		var alert = AlertViewController.Instance;
		Hidden (alert, "alertObject", "darkBG", "updatePopUp");
		Inside (alert.alertObject, alert, "label", "icon", "victory", "optionalButton");
		Inside (alert.updatePopUp, alert, "updatePopUpText");

		var login = Add<LoginMethodViewController> ();
		Hidden (login, "loginMethodPanel", "registerPanel", "successfullRegisterPanel", "resetPasswordPanel", "errorPanel", "successPanel", "rejoinMatchPanel");

		Inside (login.loginMethodPanel, login, "mailInput", "passInput");
		Inside (login.registerPanel, login, "RegMailInput", "RegPassInput", "RegRePassinput", "registerButton");
		Inside (login.resetPasswordPanel, login, "resetPasswordInput");
		Inside (login.errorPanel, login, "errorPanelTitle", "errorText");

		var rankings = Add<Rankings> ();
		rankings.gameObject.SetActive (false);
		rankings.RankingPanels = new GameObject[6];
		for (int i = 0; i < rankings.RankingPanels.Length; i++) {
			var panel = i == 2 || i == 4 ? Add ("RankingPanel" + i, typeof(PlayerRankingBanner)) : new GameObject ("RankingPanel" + i);
			panel.transform.SetParent (rankings.transform);
			rankings.RankingPanels [i] = panel;
		}

		var menu = Add<MainMenuViewController> ();
		menu.Ranking = rankings.gameObject;
		Hidden (menu, "darkBG", "popUp", "soundPanel", "RankingPopUPPanel", "spinner", "logged", "subscriptionPanel", "VIPRibbon", "PremiumLogo", "Ad", "RankingDarkBG");
		Inside (menu.RankingPopUPPanel, menu, "DontShowRankingPopUPAgain");
		Inside (menu.soundPanel, menu, "showDiceToggle");
		menu.NativeAdPopInGameSelection = NativeAdPopUp ().GetComponent<NativeAdGui> ();
		menu.NativeAdPopInGameSelection.transform.SetParent (menu.popUp.transform);
		menu.NativeAdPopInGameSelection.background.SetActive (false);
		GameObject main = new GameObject ("MainButtons");
		Button (main, "Play", menu.Play);
		Button (main, "Profile", menu.Profile);
		Button (main, "Ranking", menu.ShowRankingPanel);
		Button (main, "Sound", menu.ShowSoundPanel);
		Button (menu.popUp, "PlayOffline", menu.PlayOffline);
		Button (menu.popUp, "PlayOnline", menu.PlayOnline);
		Button (menu.soundPanel, "CloseSound", menu.HideSoundPanel);
		Button (login.errorPanel, "CloseError", menu.CloseDarkPanel);
		var upselling = Add<MainMenuUpsellingController> ();
		menu.PremiumButton = Button (main, "Premium", upselling.ShowUpselling).gameObject;
		menu.restorePurchasesButton = Button (main, "RestorePurchases", menu.RestorePurchases).gameObject;
		menu.PopUPsToClose = new[] { menu.popUp, menu.soundPanel, menu.RankingPopUPPanel, login.errorPanel, login.loginMethodPanel, login.registerPanel, login.resetPasswordPanel, login.successfullRegisterPanel, login.successPanel, menu.subscriptionPanel, menu.Ad };
	}
}
