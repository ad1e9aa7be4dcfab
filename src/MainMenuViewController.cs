/*
 * Controls the main menu scene: button handlers open and close panels, send the player to offline
 * play, online play, profile or rankings, and check connectivity before online actions. Awake
 * resets PlayerPrefs once per app version and subscribes to the unauthorized and URL events. Start
 * removes duplicate persistent objects, refreshes premium visuals, loads the user UI and
 * tournament IDs when online, and schedules push reminders once. Many handlers share darkBG and
 * the error panel of loginMethodViewController, so opening a popup usually enables darkBG and
 * closing it disables it again. Login state is read from the PlayerID key and from the user held
 * by UserData.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Widow.Analytics;
using System.IO;
using System.Net;
using DorvaVia;
using System;
using System.Collections.Generic;

public class MainMenuViewController : MonoBehaviour , IFocusable 
{

	public GameObject darkBG;
	public GameObject popUp;
	public GameObject soundPanel;
	public GameObject RankingPopUPPanel;
	public Toggle showDiceToggle;

	public Text 	userName;
	public Image 	PlayerAvatar;
	public LoginMethodViewController loginMethodViewController;
	public bool userWantsToPlayOnline;
	public bool userWantsToSeeProfile;
	public bool userWantsToRegister;
	public bool userWantsToSeeRanking;
	public bool userWantsToResfreshRanking;
	public bool userWantsToSeeFullRanking;
	/// <summary>
	/// Static, so it survives reloads of the menu scene; Start calls VerifyPlayerPrefs only on the
	/// first menu load in the process.
	/// </summary>
	private static bool refreshFromServer = true;
	public PlayerRank[] PlayerRankPrefabs;
	public Toggle DontShowRankingPopUPAgain;
	public GameObject spinner;
	public GameObject logged;
	public GameObject profileButton;
	public GameObject subscriptionPanel;
	public GameObject PremiumButton;
	public GameObject VIPButton;
	public GameObject VIPRibbon;
	public GameObject normalLogo;
	public GameObject PremiumLogo;
	public GameObject restorePurchasesButton;
	public GameObject Ad;
	public GameObject Ranking;
	public GameObject[] PopUPsToClose;
	public GameObject RankingDarkBG;
	public bool RankingDarkPanelFlag;
	public NativeAdGui NativeAdPopInGameSelection;
	public Image NativeAdPopUpImage;
	public GameObject GoogleAnalyticsPrefabTeg;
	public GameObject GoogleAnalyticsPrefabWarStrategy;
	public Rankings rankings;
	public GameObject talbetixButton;
	/// <summary>
	/// Set by PlayOffline and checked by PlayOnline, so once an offline game is starting, an online
	/// request from the same menu is ignored.
	/// </summary>
	private bool goingToOfflineGame;

	private const string TALBETIX_URL_KEY = "TalbetixURLKey";
	private string talbetixDefaultUrl = "http://portal.example/teg";

	/// <summary>
	/// Searches the scene on every access instead of caching, so it returns null when no controller
	/// is loaded and each call pays for a search.
	/// </summary>
	public static MainMenuViewController Instance {
		get {
			return FindObjectOfType (typeof(MainMenuViewController)) as MainMenuViewController;
		}
	}

	void Awake(){
		// The key includes Application.version, so the first launch of each new version wipes
		// every PlayerPrefs entry (login data, the push notification marker, premium flags) before
		// writing the marker for that version.
		if(!PlayerPrefs.HasKey("FirstTimeOpenedAfterIntalling" + Application.version)){
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetString("FirstTimeOpenedAfterIntalling" + Application.version,"Played");
		}

		Analytics.Init();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Both removed again in OnDestroy.
		ElvitroManager.instance.onUnauthorized += OnUnauthorized;
		BugsBunnyManager.instance.OnTalbetixURLRetrieveSuccess += UpdateTalbetixURL;
	}

	void Start(){
		FocusController.Instance.Push(this);
		LeaveOnlyOneObjectWithTag("SoundCamera");  // in case we came from a rejoin (and the SoundCamera has been moved), make sure we have a single SoundCamera
		LeaveOnlyOneObjectWithTag("SoundManager");
		LeaveOnlyOneObjectWithTag("AchievementManager");
		LeaveOnlyOneObjectWithTag("Analytics");
		RefreshPremiumUI();
		// RequireInternetMethods fills in the logged-in user UI before it performs the blocking
		// connectivity check, and its result also gates the server refresh below.
		bool userHaveInternet = RequireInternetMethods(); // check the user has internet
		if(refreshFromServer){
			refreshFromServer = false;
			VerifyPlayerPrefs( userHaveInternet );
		}
		PublicityController.Instance.ShowPublicity(PlayerPrefs.HasKey("fnaLoading"), PlacementsEnum.DEFAULT, "Loading Screen", true);
		RegisterPushNotification();
		SceneMessenger messenger = FindObjectOfType<SceneMessenger>();
		if(messenger != null){
			// A SceneMessenger left over from a previous scene has its session closed on return to
			// the menu.
			messenger.CloseSession();
		}
		Singleton<UserData>.instance.FindAchievement();
	}

	void OnDestroy(){
		ElvitroManager.instance.onUnauthorized -= OnUnauthorized;
		BugsBunnyManager.instance.OnTalbetixURLRetrieveSuccess -= UpdateTalbetixURL;
		ElvitroManager.tournamentServices.onGetActiveTournamentsSuccessfull -= GetTournamentCallBack;
		ElvitroManager.tournamentServices.onGetActiveTournamentsSuccessfull -= rankings.GetTournamentCallBack;
		FocusController.Instance.Remove(this);
	}

	void RegisterPushNotification(){
		// The marker key means the four reminders are scheduled only once, until PlayerPrefs are
		// wiped by Awake on a version change or by DeleteAllPrefs.
		if(!PlayerPrefs.HasKey("PushNotificationRegistered")){
			PlayerPrefs.SetInt("PushNotificationRegistered", 1);
			string title = "T.E.G. Movil";
			PushNotificationManager.instance.ScheduleNotification(new PushNotification(title,Localization.Instance.Localize("PushNotification72hs"),259200)); // 259200 seconds = 3 days
			PushNotificationManager.instance.ScheduleNotification(new PushNotification(title,Localization.Instance.Localize("PushNotification7dias"),604800)); // 604800 seconds = 7 days
			PushNotificationManager.instance.ScheduleNotification(new PushNotification(title,Localization.Instance.Localize("PushNotification15dias"),1296000)); // 1296000 seconds = 15 days
			PushNotificationManager.instance.ScheduleNotification(new PushNotification(title,Localization.Instance.Localize("PushNotification30dias"),2592000)); // 2592000 seconds = 30 days
		}
	}

	// *************************** BUTTONS *****************************
	public void Play(){
		AudioManager.instance.PlaySfx("snd_button");
		darkBG.SetActive(true);
		popUp.SetActive(true);
		// The native ad background is shown only when a PLAY_POPUP ad is available and the fnaPlay
		// key exists; otherwise it is explicitly hidden.
		if(NativeAdManager.instance.IsAvailable(PlacementsEnum.PLAY_POPUP) && PlayerPrefs.HasKey("fnaPlay")){
			NativeAdPopInGameSelection.background.SetActive(true);
			NativeAdPopUpImage.enabled =enabled;
		}else
			NativeAdPopInGameSelection.background.SetActive(false);
	}

	public void ShowRankingPanel(){
		AudioManager.instance.PlaySfx("snd_button");
		PublicityController.Instance.ShowPublicity(PlayerPrefs.HasKey("fnaRanking"), PlacementsEnum.DEFAULT, "Rankings Popup", true);
		// ConnectedToInternet makes a synchronous web request with a timeout of up to 7000 ms, so
		// this button can stall the frame while offline.
		if(!ConnectedToInternet()){
			darkBG.SetActive(true);
			loginMethodViewController.errorPanel.SetActive(true);
			loginMethodViewController.errorText.text = Localization.Instance.Localize("NoInternetRanking");
		}else{
			Ranking.SetActive(true);
		}
	}

	public void OpenHelp(){
	}

	public void ShowMonthlyFullRank(){
		if(PlayerPrefs.HasKey("PlayerID")){
			ShowFullRanking();
		}else{
			OpenLogInPopUp(1);
		}
	}

	/// <summary>
	/// Index 0 opens login to refresh the ranking and makes CloseDarkPanel use RankingDarkBG. Index
	/// 1 goes straight to the full ranking. Any other index, or a stored PlayerID, does nothing
	/// beyond the internet check.
	/// </summary>
	public void OpenLogInPopUp( int index ){
		if(!ConnectedToInternet()){
			darkBG.SetActive(true);
			loginMethodViewController.errorPanel.SetActive(true);
			loginMethodViewController.errorText.text = Localization.Instance.Localize("NoInternetRanking");
		}else if(!PlayerPrefs.HasKey("PlayerID")){
			switch (index) {
				case 0:
					userWantsToResfreshRanking = true;
					RankingDarkPanelFlag = true;
					spinner.SetActive(true);
					RankingDarkBG.SetActive(true);
					loginMethodViewController.Open();
					// The spinner only covers the first second while the login panel opens.
					Invoke("deactiveSpinner",1f);
					break;
				case 1:
					userWantsToSeeFullRanking = true;
					ShowFullRanking();
					break;
				}
		}
	}

	public void CloseDarkPanel(){
		// RankingDarkPanelFlag, set by OpenLogInPopUp case 0, decides whether the general or the
		// ranking dark background is hidden.
		if(!RankingDarkPanelFlag){
			darkBG.SetActive(false);
		}else{
			RankingDarkBG.SetActive(false);
		}
	}

	public void CloseLoginPanel(){
		if(!RankingDarkPanelFlag){
			darkBG.SetActive(false);
		}else{
			RankingDarkBG.SetActive(false);
		}
		// PopUPsToClose needs at least five entries here, or the index throws
		// IndexOutOfRangeException.
		PopUPsToClose[4].SetActive(false);
	}


	public void ShowFullRanking()
	{
		Ranking.GetComponent<Rankings>().ShowMonthFullRanking();
	}

	public void ResetPlayerRank(){
		// Null array entries are skipped so unassigned slots do not throw.
		if ( PlayerRankPrefabs != null && PlayerRankPrefabs.Length > 0 ){
			foreach (PlayerRank playerRank in PlayerRankPrefabs)
			{
				if (playerRank != null)
				{
					playerRank.ResetData();
				}	
			}
		}
	}

	public void HideRankingPanel(){
		AudioManager.instance.PlaySfx("snd_back");
		darkBG.SetActive(false);
		Ranking.GetComponent<Rankings>().ResetRankingView();
		Ranking.SetActive(false);

	}

	public void ShowSoundPanel(){
		AudioManager.instance.PlaySfx("snd_button");
		darkBG.SetActive(true);
		soundPanel.SetActive(true);
	}

	public void HideSoundPanel(){
		AudioManager.instance.PlaySfx("snd_button");
		darkBG.SetActive(false);
		soundPanel.SetActive(false);
	}
	
	public void ShowRankingPopUPPanel(){
		darkBG.SetActive(true);
		RankingPopUPPanel.SetActive(true);
	}
	
	public void ShowErrorPanel(){
		darkBG.SetActive(true);
		loginMethodViewController.errorPanel.SetActive(true);
		loginMethodViewController.errorText.text = Localization.Instance.Localize("NoInternetRanking");
	}
	
	public void ShowAllTimeFullRanking(){
		AudioManager.instance.PlaySfx("snd_button");
		
		if(!ConnectedToInternet()){
			ShowErrorPanel();
		}else{
			Ranking.GetComponent<Rankings>().ShowAllTimeFullRanking();
		}
	}

	/// <summary>
	/// Backs out one level per call: an open ranking screen is handled first, then the first active
	/// popup in PopUPsToClose. Only when nothing is open does it record the session duration and
	/// quit.
	/// </summary>
	public void Close(){
		if(Ranking != null && Ranking.activeInHierarchy){
			Rankings rankingsController = Ranking.GetComponent<Rankings>();
			// Panels 1, 3 and 4 go back through ResetRankingView, 2 and 5 go back to the monthly
			// ranking, and 0 closes the ranking entirely. Other values change nothing but still
			// return before the quit below.
			switch(rankingsController.CurrentActivePanel){
				case 0 :
					darkBG.SetActive(false);
					Ranking.SetActive(false);
					break;
				case 1 :
					rankingsController.ResetRankingView();
					break;
				case 2 :
					rankingsController.ShowMonthRanking();
					break;
				case 3 :
					rankingsController.ResetRankingView();
					break;
				case 4 :
					rankingsController.ResetRankingView();
					break;
				case 5 :
					rankingsController.ShowMonthRanking();
					break;
				default:
					break;
			}
			
			return;
		}
		// Only the first active popup in array order is closed per call, together with darkBG.
		foreach( GameObject popUP in PopUPsToClose){
			if(popUP != null && popUP.activeInHierarchy){
				darkBG.SetActive(false);
				popUP.SetActive(false);
				return;
			}
		}
		Debug.Log("Quit app");
		Analytics.SessionDuration(new AnalyticsBuilder());
		Application.Quit ();
	}

	// *************************** METHODS *****************************

	public void RefreshPremiumUI(){
		// Subscription is checked before one-time premium. For a free user the premium and restore
		// buttons appear only once UnibillInitializer reports ready.
		if( Premium.HasSubscription() ){
			VIPButton.SetActive(false);
			VIPRibbon.SetActive(true);
			PremiumButton.SetActive(false);
			normalLogo.SetActive(false);
			PremiumLogo.SetActive(true);
			restorePurchasesButton.SetActive(false);
		} 
		else if( Premium.HasPremium() ){
			VIPButton.SetActive(UnibillInitializer.IsReady());
			VIPRibbon.SetActive(false);
			PremiumButton.SetActive(false);
			normalLogo.SetActive(false);
			PremiumLogo.SetActive(true);
			restorePurchasesButton.SetActive(UnibillInitializer.IsReady());
			VIPButton.SetActive(false);
			restorePurchasesButton.SetActive(false);
		} 
		else {
			VIPRibbon.SetActive(false);
			VIPButton.SetActive(false);
			PremiumButton.SetActive(UnibillInitializer.IsReady());
			restorePurchasesButton.SetActive(UnibillInitializer.IsReady());
			normalLogo.SetActive(true);
			PremiumLogo.SetActive(false);
		}
	}

	public void VerifyPlayerPrefs( bool userHaveInternet ){
		// Does nothing without internet or without a user already held by UserData; otherwise it
		// shows the spinner and passes that user to GetUserCallback.
		if(userHaveInternet && Singleton<UserData>.instance.GetUser() != null ) {
			spinner.SetActive(true);
			GetUserCallback(Singleton<UserData>.instance.GetUser());
		}
	}

	/// <summary>
	/// Called by name from the browser script in ResolveWebBrowserVariables; the stored PlayerID
	/// leads to further work only if UserData already holds a user.
	/// </summary>
	public void SetUserIdFromBrowser(string userID){
		Debug.Log("USER ID: " + userID);
		PlayerPrefs.SetString("PlayerID",userID);
		VerifyPlayerPrefs(true);
	}

	public void MoreGames(){
		AudioManager.instance.PlaySfx("snd_button");
		Ad.SetActive(true);
	}

	/// <summary>
	/// spinner is null-checked because this runs from an ElvitroManager event rather than from a
	/// menu button.
	/// </summary>
	public void OnUnauthorized(){
		if(spinner != null){
			spinner.SetActive(false);
		}
		CloseSession();
	}

	/// <summary>
	/// Stores the URL delivered by BugsBunnyManager so RedirectToTALBETIX prefers it over
	/// talbetixDefaultUrl, including after restarts.
	/// </summary>
	public void UpdateTalbetixURL( string response ){
		PlayerPrefs.SetString(TALBETIX_URL_KEY,response);
	}

	public void RedirectToTALBETIX(){
		if(PlayerPrefs.HasKey(TALBETIX_URL_KEY)){
			Application.OpenURL(PlayerPrefs.GetString(TALBETIX_URL_KEY));
		}else{
			Application.OpenURL(talbetixDefaultUrl);
		}
	}

	/// <summary>
	/// Clears login data in PlayerPrefs, then the Facebook session (only when the SDK is
	/// initialized) and UserData. It resets the logged-in UI and clears the premium flags before
	/// refreshing the premium UI.
	/// </summary>
	public void CloseSession(){
		AudioManager.instance.PlaySfx("snd_back");
		LoginMethodViewController.CleanUserDataFromPlayerPrefs();
		if(Facebook.Unity.FB.IsInitialized)
			Facebook.Unity.FB.LogOut();
		Singleton<UserData>.instance.ClearUser();
		logged.SetActive(false);
		profileButton.SetActive(true);
		Premium.CleanSubscriptionAndPremiumFlags();
		RefreshPremiumUI();
	}

	public void PlayOffline(){
		AudioManager.instance.PlaySfx("snd_button");
		// Ignored while the login method panel is open.
		if(loginMethodViewController.loginMethodPanel.activeSelf){
			return;
		}
		goingToOfflineGame = true;
		string json = ReadContents();
		// A missing save file and an empty one both give an empty string, which opens game setup.
		// Otherwise the JSON is parsed into a Hashtable and the saved game is resumed through
		// Data.
		if(!json.Equals(string.Empty)){
			Hashtable table = MiniJsonExtensions.hashtableFromJson(json);
			Data.Instance.SetSavedGameAndStart(table);
		}else{
			SceneManager.LoadScene("GameOptions");
		}
	}

	public void PlayOnline(){
		AudioManager.instance.PlaySfx("snd_button");
		if(goingToOfflineGame){
			return;
		}
		popUp.SetActive(false);
		// Without internet, a player with no user gets the error panel, while a known user gets an
		// alert instead.
		if(!ConnectedToInternet()){
			if(Singleton<UserData>.instance.GetUser() == null )
			{
				darkBG.SetActive(true);
				loginMethodViewController.errorPanel.SetActive(true);
				loginMethodViewController.errorText.text = Localization.Instance.Localize("NoInternet");
			} else {
				AlertViewController.Instance.Show( Localization.Instance.Localize("NoInternetTryAgainLater"), null);
			}
			
		}else if(PlayerPrefs.HasKey("PlayerID")){

			// A stored PlayerID counts as logged in: userWantsToPlayOnline is raised and the
			// balancer connection starts while the spinner shows.
			darkBG.SetActive(false);
			spinner.SetActive(true);
			userWantsToPlayOnline = true;
			loginMethodViewController.ConnectToBalancer();
		}else{

			// No PlayerID means the player has to log in first.
			loginMethodViewController.Open();
		}
	}

	public void Profile(){
		AudioManager.instance.PlaySfx("snd_button");
		if(!ConnectedToInternet()){
			darkBG.SetActive(true);
			loginMethodViewController.errorPanel.SetActive(true);
			loginMethodViewController.errorText.text = Localization.Instance.Localize("NoInternetProfile");
		}else{
			// The flag is raised before the login check, so it is set whether the profile loads
			// now or the login panel opens.
			userWantsToSeeProfile = true;
			if(PlayerPrefs.HasKey("PlayerID")){
				darkBG.SetActive(false);
				SceneManager.LoadSceneAsync("Profile");
			}else{
				spinner.SetActive(true);
				darkBG.SetActive(true);
				loginMethodViewController.Open();
				Invoke("deactiveSpinner",1f);
			}
		}
	}

	public void deactiveSpinner(){
		spinner.SetActive(false);
	}

	/// <summary>
	/// The network counts as up only when the first 80 characters fetched from google.com contain
	/// schema.org/WebPage. An empty result, the literal timeout string or a page without that
	/// marker all count as offline.
	/// </summary>
	public bool ConnectedToInternet() {
		string HtmlText = GetHtmlFromUri("http://google.com");

		if(HtmlText == string.Empty) {
			return false;
		}
		if(!HtmlText.Contains("schema.org/WebPage")) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Blocks the calling thread for the request, with a 7000 ms timeout, and returns at most the
	/// first 80 characters of a response with status 200 to 298. Other statuses give an empty
	/// string, a WebException gives the literal timeout, and any other exception gives an empty
	/// string.
	/// </summary>
	public string GetHtmlFromUri(string resource) {
		string html = string.Empty;    
		HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);
		req.Timeout = 7000;
		try {
			using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse()) {
				bool isSuccess = (int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200; 
				if(isSuccess) {
					using (StreamReader reader = new StreamReader(resp.GetResponseStream())) {
						// All 80 buffer slots are appended, so a shorter read leaves trailing null
						// characters in the result.
						char[] buffer = new char[80]; 
						reader.Read(buffer, 0, buffer.Length);
						foreach(char ch in buffer) { 
							html += ch; 
						}
					}
				}
			}
		} catch(WebException) {
			return "timeout";
		} catch {
			return string.Empty;
		}
		return html;
	}

	/// <summary>
	/// Removes every locally stored premium and subscription key, saves at once, and refreshes the
	/// buttons to match.
	/// </summary>
	public void DeletePremiumLocal(){
		Debug.Log("Deleting premium locally");
		PlayerPrefs.DeleteKey(Premium.PREMIUM_FLAG);
		PlayerPrefs.DeleteKey(Premium.STORE_PREMIUM_FLAG);
		PlayerPrefs.DeleteKey(Premium.EXPIRATION_DATE);
		PlayerPrefs.DeleteKey("PurchaseDate");
		PlayerPrefs.DeleteKey("SubscriptionId");
		PlayerPrefs.DeleteKey("Token");
		PlayerPrefs.Save();
		RefreshPremiumUI();
	}

	public void DeletePremiumServer(){
		if( PlayerPrefs.HasKey("PlayerID") )
		{
			Debug.Log("Deleting premium for user " + PlayerPrefs.GetString("PlayerID"));
		}
		else
		{
			Debug.Log("User not logged in");
		}
	}

	public void RestorePurchases(){
		StoreController.Instance.showSuccessPopup = false;
		AudioManager.instance.PlaySfx("snd_button");
		Unibiller.restoreTransactions();
	}

	/// <summary>
	/// Wipes every PlayerPrefs key, not only the premium ones, so login, push marker and version
	/// marker go too; the UI is then reset to logged out.
	/// </summary>
	public void DeleteAllPrefs(){
		Debug.Log("Deleting all prefs");
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		RefreshPremiumUI();
		logged.SetActive(false);
		profileButton.SetActive(true);
	}

	public void OpenLink (string url){
		Application.OpenURL(url);
	}

	/// <summary>
	/// Web build path: asks the host page to load the session, waits one frame, then evaluates
	/// script that calls SetUserIdFromBrowser on this object with window.userid.
	/// </summary>
	public IEnumerator ResolveWebBrowserVariables(){
		Debug.Log("ResolveWebBrowserVariables");
		spinner.SetActive(true);
		Application.ExternalCall("parent.loadUserSession");
		yield return null;
		Application.ExternalEval ( "UnityObject2.instances[0].getUnity().SendMessage('MainMenuViewController', 'SetUserIdFromBrowser', window.userid);");
	}

	private bool RequireInternetMethods(){
		DorvaVia.User user = Singleton<UserData>.instance.GetUser();
		if(user != null){
			AnalyticsManager.instance.SetUserId(user.id);

			//show name
			logged.SetActive(true);
			// The logged-in button is disabled for one second by NoClickTimer right after it
			// appears.
			StartCoroutine( NoClickTimer() );
			profileButton.SetActive(false);
			userName.text = user.nickName;
			ImageDownloader.GetImageByUrl( user.profilePicturePath , PlayerAvatar, null);
		}

		if( ConnectedToInternet() ){
			// The PLAY_POPUP native ad is preloaded only when ads are in use and fnaPlay is set.
			// Exceptions are logged so the rest of the menu setup still runs.
			if(PublicityController.Instance.UseAds() && PlayerPrefs.HasKey("fnaPlay")){
				try{
					NativeAdManager.instance.SetPreferedPopUp(PlacementsEnum.PLAY_POPUP,NativeAdPopInGameSelection);
					NativeAdManager.instance.Preload(PlacementsEnum.PLAY_POPUP, "Loading Screen");
				}catch (Exception e){
					Debug.LogError(e.Message);
				}
			}

			//GET MONTHLY TOURNAMENT ID

			System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(GetCultureInfoCode(Localization.GetDefaultLanguage()));

			System.Globalization.DateTimeFormatInfo info = culture.DateTimeFormat;
			
			// Tournament IDs are fetched when none is stored or when the stored month label
			// differs from the current month name in the game language, capitalised. For Spanish
			// in March, culture es-AR gives marzo, which is compared as Marzo.
			if (!PlayerPrefs.HasKey("MonthlyTournament") || PlayerPrefs.GetString("MonthlyFromToDate") != UppercaseFirst(info.GetMonthName(DateTime.Now.Month)))
			{
				// Handlers are added on each fetch and removed again in OnDestroy, so menu loads
				// do not stack callbacks.
				ElvitroManager.tournamentServices.onGetActiveTournamentsSuccessfull += GetTournamentCallBack;
				ElvitroManager.tournamentServices.onGetActiveTournamentsSuccessfull += rankings.GetTournamentCallBack;
				ElvitroManager.tournamentServices.GetActiveTournaments();
			}
			// The balancer connection starts on every online menu load, after any tournament
			// request.
			loginMethodViewController.ConnectToBalancer();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps the game language to a culture for month names; any language not listed falls back to
	/// en-US.
	/// </summary>
	private string GetCultureInfoCode(string language){
		string cultureInfoCode = string.Empty;
		switch(language){
		case "Portuguese":
			cultureInfoCode = "pt-BR";
			break;
		case "Spanish":
			cultureInfoCode = "es-AR";
			break;
		case "Chinese":
			cultureInfoCode = "zh-CN";
			break;
		case "English":
			cultureInfoCode = "en-US";
			break;
		default:
			cultureInfoCode = "en-US";
			break;
		}
		return cultureInfoCode;
	}

	/// <summary>
	/// Capitalises only the first character, so marzo becomes Marzo; null or empty input returns an
	/// empty string.
	/// </summary>
	private string UppercaseFirst(string s){
		if (string.IsNullOrEmpty(s))
		{
			return string.Empty;
		}
		char[] letters = s.ToCharArray();
		letters[0] = char.ToUpper(letters[0]);
		return new string(letters);
	}

	private IEnumerator NoClickTimer(){
		logged.GetComponent<Button>().enabled = false;
		yield return new WaitForSeconds(1);
		logged.GetComponent<Button>().enabled = true;
	}

	/// <summary>
	/// Shows the ranking popup half a second after it starts, unless DontShowRankingPopUPAgain has
	/// been stored.
	/// </summary>
	private IEnumerator PopUPTimer(){
		yield return new WaitForSeconds(0.5f);
		if(!PlayerPrefs.HasKey("DontShowRankingPopUPAgain")){
			ShowRankingPopUPPanel();
		}
	}

	/// <summary>
	/// Keeps the first object returned by FindGameObjectsWithTag and destroys all later ones; zero
	/// or one match is left alone.
	/// </summary>
	private void LeaveOnlyOneObjectWithTag(string tag){
		GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag(tag);
		if(objectsWithTag.Length > 1){
			for(int x = 1; x < objectsWithTag.Length; x++){
				Destroy(objectsWithTag[x]);
			}
		}
	}

	/// <summary>
	/// Reads the whole save file from the persistent data path; a missing file returns an empty
	/// string.
	/// </summary>
	private string ReadContents(){
		if(!File.Exists(Application.persistentDataPath + "/tegsavegame.teg")){
			return string.Empty;
		}
		string result;
		using(TextReader tr = new StreamReader(Application.persistentDataPath + "/tegsavegame.teg")){
			result = tr.ReadToEnd();
			tr.Close();
		}
		return result;
	}

	private void DeletePremiumCallback(string message){
		Debug.Log("DeletePremiumCallback message=" + message);
	}

	// Tournament Callback
	private void GetTournamentCallBack(List<DorvaVia.Tournament> tournaments){
		foreach(Tournament t in tournaments){
			if(t.type == "Monthly"){
				PlayerPrefs.SetString("MonthlyTournament",t.id);
			}else if(t.type == "Historic"){
				PlayerPrefs.SetString("AnualTournament",t.id);
			}
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Null users are ignored; a real user goes on to loginMethodViewController.checkLocked.
	/// </summary>
	public void GetUserCallback(DorvaVia.User user){
		if(user != null){
			loginMethodViewController.checkLocked(user);
		}
	}
}
