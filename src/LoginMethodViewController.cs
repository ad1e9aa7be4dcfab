/*
 * Runs the main-menu login, registration and password-reset panels and connects to online play.
 * Email login calls ElvitroManager.userServices.Auth, and Facebook login passes the Facebook token
 * to AuthFacebook. Both end in LoginCallback(User, string), which fetches subscriptions and then
 * saves the user in SetUserPrefsAndContinue. When mmvc flags ask for online play, profile or
 * registration, ConnectToBalancer fetches a server IP, CheckVersion checks the client version, and
 * VersionCallback acts on the flags. Online.Connect sets joiningOnline, after which Update passes
 * each socket message to OnWebsocketMessageReceived. That method either offers a rejoin of a match
 * or joins the shared room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.MiniJSON;
using Widow.Analytics;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using BestHTTP;
using DorvaVia;
using Facebook.Unity;


public class LoginMethodViewController : MonoBehaviour {

	#region STATICS

	/// <summary>
	/// These three constants make up the version-check query in CheckVersion.
	/// </summary>
	public const string PLATFORM = "android";
	public const string GAME = "teg";

	private const string siteUrl = "http://portal.example";
	public const string BALANCER_URL = "http://balancer.example:9200";
	public const string VERSION = "1.9";

	string LoginCallBackAnalytic = string.Empty;
	string originCallBackAnalytic = string.Empty;

	#endregion


	#region components

	public InputField mailInput;
	public InputField passInput;
	public InputField RegMailInput;
	public InputField RegPassInput;
	public InputField RegRePassinput;

	public GameObject loginMethodPanel;
	public GameObject registerPanel;
	public GameObject successfullRegisterPanel;
	public GameObject restorePasswordButton;

	public GameObject resetPasswordPanel;
	public InputField resetPasswordInput;

	public MainMenuViewController mmvc;
	public GameObject errorPanel;
	public Text errorPanelTitle;
	public Text errorText;
	public GameObject successPanel;
	public Button registerButton;

	public GameObject rejoinMatchPanel;

	/// <summary>
	/// Set true after the first Network.Connect in CheckVersion, so later checks skip that call.
	/// </summary>
	public bool isNetworkConnected = false;

	/// <summary>
	/// Holds the match id from a Connected message whose RoomId starts with "match_". RejoinMatch
	/// sends it and the Resynch reply stores it.
	/// </summary>
	private string rejoinMatchId;
	private string message;
	/// <summary>
	/// Off until WantsToPlayOnline calls Online.Connect. Until then, Update never passes messages
	/// to OnWebsocketMessageReceived.
	/// </summary>
	private bool joiningOnline = false;
	private string accessToken;
	/// <summary>
	/// Set by checkLocked and later read by SubscriptionsCallback, which has no user of its own.
	/// </summary>
	private User user;

	public static LoginMethodViewController Instance
	{
		// Searches the scene on every access and returns null when no such component exists. The
		// callbacks below use it in place of this.
		get { return FindObjectOfType(typeof(LoginMethodViewController)) as LoginMethodViewController; }
	}
		
	#endregion


	#region unity_methods

	void Awake(){
		// Subscribed in Awake and removed in OnDestroy, so a destroyed view does not stay hooked
		// to the services.
		SuscribeElvitroEvents ();
	}

	void Update () 
	{
		// Read every frame, but a message is handled only after online play has started.
		message =  Online.GetMessage();
		if (message != null && joiningOnline)
		{
			OnWebsocketMessageReceived(message);
		}
			
		// Register Panel validations
		if (registerPanel.activeSelf) {
			// Keeps the register button enabled only when the password is not empty, both password
			// fields match, and the email passes IsValidEmail. This also means WantsToRegister
			// always gets an address that contains '@'.
			if (RegPassInput.text.Length == 0 || RegPassInput.text != RegRePassinput.text || !IsValidEmail (RegMailInput.text)) {
				registerButton.interactable = false;
			} else {
				registerButton.interactable = true;
			}
		}

		// // KEY TAB NAVIGATION// //
		if (Input.GetKeyDown(KeyCode.Tab)) {
			// The three checks are separate ifs, not else-if, so each focused field moves to its
			// own next field.
			if (mailInput.isFocused) {
				FocusInputfield (passInput);
			}
			if (RegMailInput.isFocused) {
				FocusInputfield (RegPassInput);
			}
			if (RegPassInput.isFocused) {
				FocusInputfield (RegRePassinput);
			}
		}
	}
	void OnDestroy(){
		UnSuscribeElvitroEvents ();
	}

	#endregion


	#region UI_callbacks

	public void Open()
	{
		loginMethodPanel.SetActive(true);
	}

	public void Close()
	{
		AudioManager.instance.PlaySfx("snd_back");
		mmvc.darkBG.SetActive(false);
		loginMethodPanel.SetActive(false);
	}

	public void OpenRegisterPanel()
	{
		AudioManager.instance.PlaySfx("snd_button");
		loginMethodPanel.SetActive(false);
		registerPanel.SetActive(true);
	}

	public void CloseRegisterPanel()
	{
		AudioManager.instance.PlaySfx("snd_back");
		registerPanel.SetActive(false);
	}

	public void OpenResetPasswordPanel()
	{
		AudioManager.instance.PlaySfx("snd_button");
		loginMethodPanel.SetActive(false);
		resetPasswordPanel.SetActive(true);
	}

	public void CloseResetPasswordPanel()
	{
		AudioManager.instance.PlaySfx("snd_back");
		resetPasswordPanel.SetActive(false);
	}
		
	#endregion


	#region API_Callbacks

	void SuscribeElvitroEvents(){
		ElvitroManager.userServices.onAuthSuccessfull += LoginCallback;
		ElvitroManager.userServices.onAuthFail += LoginFailCallback;	
		ElvitroManager.userServices.onCreateSuccessfull += RegisterEmailCallback;
		ElvitroManager.userServices.onCreateFail += RegisterEmailFailCallback;	
		ElvitroManager.userServices.onResetPasswordSuccess += ResetPasswordSuccessCallback;
		ElvitroManager.userServices.onResetPasswordFail += SendResetPassEmailFailCallback;			
		ElvitroManager.userServices.onCurrentSubscriptionSuccess += SubscriptionsCallback;
		ElvitroManager.userServices.onCurrentSubscriptionFail += SubscriptionsFailCallback;
	}

	void UnSuscribeElvitroEvents(){
		ElvitroManager.userServices.onAuthSuccessfull -= LoginCallback;
		ElvitroManager.userServices.onAuthFail -= LoginFailCallback;	
		ElvitroManager.userServices.onCreateSuccessfull -= RegisterEmailCallback;
		ElvitroManager.userServices.onCreateFail -= RegisterEmailFailCallback;	
		ElvitroManager.userServices.onResetPasswordSuccess -= ResetPasswordSuccessCallback;
		ElvitroManager.userServices.onResetPasswordFail -= SendResetPassEmailFailCallback;			
		ElvitroManager.userServices.onCurrentSubscriptionSuccess -= SubscriptionsCallback;
		ElvitroManager.userServices.onCurrentSubscriptionFail -= SubscriptionsFailCallback;
	}

	#endregion

	#region methods

	/// <summary>
	/// Activating the field, selecting it in the EventSystem and sending a fake click together move
	/// the text cursor into the field.
	/// </summary>
	void FocusInputfield(InputField inputField){
		inputField.ActivateInputField ();
		EventSystem.current.SetSelectedGameObject (inputField.gameObject, null);
		inputField.OnPointerClick(new PointerEventData(EventSystem.current));
	}

	bool IsValidEmail(string strIn){
		return Regex.IsMatch(strIn, @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))\z");
	}

	private void SetUserPrefsAndContinue(User user, DateTime serverExpirationDate, string message)
	{		
		// A null user only logs the message, leaving saved prefs and UI as they are.
		if (user == null)
		{
			Debug.LogWarning("Error while fetching roles and expiration date: " + message);
			return;
		}

		// Old keys are removed before the new ones are written.
		CleanUserDataFromPlayerPrefs();

		string nickname = user.nickName;
		// Names over 15 characters are cut to 15 plus "...", so a 20-character name is saved as 18
		// characters. The shortened form is what gets saved and shown.
		if(nickname.Length > 15)
			nickname = nickname.Substring(0, 15)+ "...";

		PlayerPrefs.SetString("PlayerID", user.id);
		PlayerPrefs.SetString("PlayerName", nickname);
		PlayerPrefs.SetString("PlayerEmail", user.email);
		PlayerPrefs.SetString ("UserDataPrefs", user.ConvertUserToJson().ToString ());
		Online.userId = user.id;

		if (mmvc == null)
			mmvc = MainMenuViewController.Instance;		

		// In the Profile scene it stops here, after setting the user keys, so the premium update
		// and PlayerPrefs.Save below do not run.
		if (SceneManager.GetActiveScene().name == "Profile")
			return;

		mmvc.logged.SetActive(true);
		mmvc.userName.text = nickname;

		// SUBS DATE
		Premium.UpdatePremium(user, serverExpirationDate, message);
		PlayerPrefs.Save();
		mmvc.RefreshPremiumUI();

		// The mmvc flags choose the next step, and the first true flag wins. Online play and
		// profile go through the balancer, and the ranking flags are reset after use.
		if (mmvc.userWantsToPlayOnline || mmvc.userWantsToSeeProfile) {
			ConnectToBalancer ();
		} else if (mmvc.userWantsToResfreshRanking) {
			mmvc.userWantsToResfreshRanking = false;
			mmvc.spinner.SetActive (false);
			mmvc.ResetPlayerRank ();
			mmvc.RankingDarkBG.SetActive (false);
			loginMethodPanel.SetActive (false);
		} else if (mmvc.userWantsToSeeFullRanking) {
			mmvc.userWantsToSeeFullRanking = false;
			mmvc.spinner.SetActive (false);
			mmvc.ResetPlayerRank ();
			mmvc.ShowFullRanking ();
			mmvc.RankingDarkBG.SetActive (false);
			loginMethodPanel.SetActive (false);
		} else {
			mmvc.spinner.SetActive (false);
		}

		mmvc.profileButton.SetActive(false);
		AnalyticsManager.instance.SetUserId(PlayerPrefs.GetString("PlayerID"));
	}

	void SendGoogleAnalyticsServerEvent (string message){
	}
	private void WantsToRegister()
	{
		if (mmvc != null && mmvc.userWantsToRegister) {
			User newUser = new User ();
			newUser.email = RegMailInput.text;
			newUser.password = RegPassInput.text;
			newUser.profilePicturePath = "http://portal.example/images/usr-default.png";
			newUser.thumbnailPicturePath = "http://portal.example/images/usr-default.png";
			newUser.nickName = newUser.email.Substring (0, newUser.email.IndexOf ('@'));
			newUser.ipAddress = Network.player.externalIP;
			ElvitroManager.userServices.CreateUser(newUser);
		}
	}

	void RegisterEmailFailCallback(string error)
	{
		MainMenuViewController.Instance.spinner.SetActive (false);
		MainMenuViewController.Instance.userWantsToRegister = false;
		LoginMethodViewController view = Instance;
		view.registerPanel.SetActive (false);
		view.errorPanel.SetActive (true);
		view.errorPanelTitle.text = Localization.Instance.Localize ("Error");
		// An error text containing 409 shows the email-in-use message. Any other failure shows the
		// generic retry message.
		if (error.Contains ("409")) {
			view.errorText.text = Localization.Instance.Localize ("EmailAlreadyUsed");
		} else {
			view.errorText.text = Localization.Instance.Localize("ErrorTryAgainLater");
		}
	}

	private void WantsToPlayOnline()
	{
		// After Connect, joiningOnline lets Update start passing socket messages.
		if (mmvc.userWantsToPlayOnline) {
			Online.Connect ();
			joiningOnline = true;
		} 
	}

	public void WantsToSeeProfile()
	{
		if (mmvc.userWantsToSeeProfile) {
			SceneManager.LoadScene ("Menu");
		}
	}

	public void LoginWithEmail(){
		AudioManager.instance.PlaySfx("snd_button");
		// The result arrives through the onAuthSuccessfull or onAuthFail events subscribed in
		// Awake.
		ElvitroManager.userServices.Auth (mailInput.text, passInput.text);
		LoginCallBackAnalytic = "Logueo con mail";
		originCallBackAnalytic = "Mail";
		mmvc.spinner.SetActive (true);
	}

	public void LoginWithFB() 
	{
		AudioManager.instance.PlaySfx("snd_button");
		// Facebook is set up once. Later calls go straight to OnInitComplete.
		if (!FB.IsInitialized) {
			FB.Init (() => 
				{
					OnInitComplete ();
				}, 
			OnHideUnity);
				} else {
						OnInitComplete ();
				}
	}

	public void RegisterWithEmail()
	{
		AudioManager.instance.PlaySfx("snd_button");
		mmvc.spinner.SetActive (true);
		// Registration waits for the balancer and version checks. VersionCallback then calls
		// WantsToRegister, which reads this flag.
		mmvc.userWantsToRegister = true;
		ConnectToBalancer ();
	}

	public void SendResetPassEmail()
	{
		AudioManager.instance.PlaySfx("snd_button");
		MainMenuViewController.Instance.spinner.SetActive (true);
		ElvitroManager.userServices.ResetPassword(resetPasswordInput.text);
	}
		
	void ResetPasswordSuccessCallback(string msg)
	{
		MainMenuViewController.Instance.spinner.SetActive(false);
		LoginMethodViewController view = Instance;
		view.resetPasswordPanel.SetActive (false);
		view.loginMethodPanel.SetActive (false);
		view.errorPanel.SetActive(true);
		view.errorPanelTitle.text = Localization.Instance.Localize ("Congrats");
		view.errorText.text = Localization.Instance.Localize("NewPassSent");
	}

	public void SendResetPassEmailFailCallback(string error)
	{
		MainMenuViewController.Instance.spinner.SetActive (false);

		LoginMethodViewController view = Instance;
		view.resetPasswordPanel.SetActive (false);
		view.loginMethodPanel.SetActive (false);
		view.errorPanel.SetActive(true);
		view.errorPanelTitle.text = Localization.Instance.Localize ("Error");
		// An error text containing 300 or 202 shows the invalid-email message. Anything else shows
		// the generic retry message.
		if (error.Contains ("300") || error.Contains ("202"))
			view.errorText.text = Localization.Instance.Localize ("EmailNotValid");
		else
			view.errorText.text = Localization.Instance.Localize ("ErrorTryAgainLater");

		MainMenuViewController.Instance.RefreshPremiumUI();
	}

	/// <summary>
	/// Handles the onAuthSuccessfull event for both email and Facebook auth. Code "102" also logs a
	/// Facebook registration event before the subscription lookup.
	/// </summary>
	public void LoginCallback(User user, string code)
	{
		if (code == "102") {
			Analytics.RegistrationCompleted(new AnalyticsBuilder()
				.Add(DataType.RegisteringTo, user.id)
				.Add(DataType.Game, BugsBunnyManager.GetGameID())
				.Add(DataType.Category, "Identificacion")
				.Add(DataType.Action, "Registro")
				.Add(DataType.Label, "Facebook"));
		}
		checkLocked (user);	
	}

	public void LoginFailCallback(string error)
	{
		MainMenuViewController.Instance.spinner.SetActive (false);

		Instance.loginMethodPanel.SetActive(false);
		Instance.errorPanel.SetActive(true);
		Instance.restorePasswordButton.SetActive (false);
		// 409 keeps the saved user data and offers a password reset. Every other failure clears
		// the saved user first.
		if (error.Contains ("409")) {
			Instance.restorePasswordButton.SetActive (true);
			Instance.errorText.text = Localization.Instance.Localize ("PolicyChangesPasswordResetText");
			Instance.errorPanelTitle.text = Localization.Instance.Localize ("PolicyChangesPasswordResetTitle");
		} else {
			CleanUserDataFromPlayerPrefs ();
			if (error.Contains ("401")) {
				Instance.errorText.text = Localization.Instance.Localize ("UserPassInvalid");
				Instance.errorPanelTitle.text = Localization.Instance.Localize ("Error");
			} else {
				Instance.errorPanelTitle.text = Localization.Instance.Localize ("Error");
				Instance.errorText.text = Localization.Instance.Localize ("ErrorTryAgainLater");
			}
		}
		MainMenuViewController.Instance.RefreshPremiumUI();
	}

	public void RestorePasswordButtonAction(){
		Instance.errorPanel.SetActive (false);
		Instance.restorePasswordButton.SetActive (false);
		MainMenuViewController.Instance.spinner.SetActive (true);
		// Uses the email typed in the login field, so the reset goes to the address that just
		// failed to log in.
		ElvitroManager.userServices.ResetPassword(mailInput.text);
		CleanUserDataFromPlayerPrefs ();
	}

	void SubscriptionsCallback(List<Subscription> subscriptions)
	{
		// Starts at MinValue, so an empty list, or one whose first entry is recurrent, passes
		// MinValue on as the expiration date.
		DateTime expirationDate = DateTime.MinValue;
		DateTime tempDate = DateTime.MinValue;
		foreach (Subscription subscription in subscriptions) 
		{
			// Scanning stops at the first recurrent subscription, so only non-recurrent entries
			// before it count. For example, with expirations in March, then May, then a recurrent
			// entry, the result is May.
			if (subscription.recurrent){
				break;
			}
			tempDate = Convert.ToDateTime (subscription.expirationDate);
			if (expirationDate < tempDate) {
				expirationDate = tempDate;
			}
		}
		// Uses the user stored by checkLocked, since the subscription event carries only the list.
		SetUserPrefsAndContinue (user, expirationDate, string.Empty);
	}

	void SubscriptionsFailCallback(string error)
	{
		Debug.LogWarning("Error while fetching suscriptions for expiration date: " + error);
		MainMenuViewController.Instance.spinner.SetActive (false);
		Instance.loginMethodPanel.SetActive(false);
		Instance.errorPanel.SetActive(true);
		Instance.errorPanelTitle.text = Localization.Instance.Localize ("Error");
		Instance.errorText.text = Localization.Instance.Localize ("ErrorTryAgainLater");
	}

	public void RegisterEmailCallback(User user, string code)
	{
		Analytics.RegistrationCompleted(new AnalyticsBuilder()
			.Add(DataType.RegisteringTo, user.id)
			.Add(DataType.Game, BugsBunnyManager.GetGameID())
			.Add(DataType.Category, "Identificacion")
			.Add(DataType.Action, "Registro")
			.Add(DataType.Label, "Email"));

		// The event may run before mmvc is set in the Inspector, so it falls back to the scene's
		// controller.
		if (mmvc == null) 
			mmvc = MainMenuViewController.Instance;

		mmvc.spinner.SetActive (false);
		if (registerPanel != null)
			registerPanel.SetActive (false);
		if (successfullRegisterPanel != null)
			successfullRegisterPanel.SetActive (true);
		mmvc.userWantsToRegister = false;
	}

	public void RegisterFBCallback(User user)
	{
		if (user != null) {
			checkLocked (user);
		}
	}



	public void checkLocked (User userParam)
	{
		// The user must be stored before the request, because SubscriptionsCallback reads this
		// field.
		user = userParam;
		ElvitroManager.userServices.CurrentSubscription(user.id);
	}

	public void CleanUserDataFromPlayerPrefsButtonAction(){
		CleanUserDataFromPlayerPrefs ();
	}

	/// <summary>
	/// Static so other code can log the user out without an instance. It removes the same four keys
	/// that SetUserPrefsAndContinue writes.
	/// </summary>
	public static void CleanUserDataFromPlayerPrefs()
	{		
		PlayerPrefs.DeleteKey ("UserDataPrefs");
		PlayerPrefs.DeleteKey("PlayerID");
		PlayerPrefs.DeleteKey("PlayerName");	
		PlayerPrefs.DeleteKey("PlayerEmail");
		AnalyticsManager.instance.SetUserId(string.Empty);
	}

	void OnInitComplete(){
		List<string> readPermissions = new List<string> ();
		readPermissions.Add("email");
		// The LoginCallback passed here is the ILoginResult overload, not the auth-event handler
		// with the same name.
		FB.LogInWithReadPermissions (readPermissions, LoginCallback);	
	}

	void LoginCallback(ILoginResult result) {
		// An error or a cancelled login only logs. The spinner comes on only on success, before
		// the profile request.
		if (result.Error != null) {
			Debug.Log ("Error Response:\n" + result.Error);
		} else if (!FB.IsLoggedIn) {
			Debug.Log ("Login cancelled by Player");
		} else {
			Debug.Log ("Login was successful!");
			mmvc.spinner.SetActive (true);
			// The token is kept so DataLoginCallBack can send it with the profile fields.
			accessToken = result.AccessToken.TokenString;
			FB.API ("me?fields=id,name,email", HttpMethod.GET, DataLoginCallBack);
		}
	}

	void OnHideUnity (bool isGameShown){
		Debug.Log ("Is game showing? " + isGameShown);
	}

	private void DataLoginCallBack(IGraphResult result){

		// Expects id, name and email in the response, and throws if one is missing. The account is
		// then authenticated through AuthFacebook like email login.
		var dict = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as IDictionary;
		string fbId = dict ["id"].ToString();
		string fbName = dict ["name"].ToString();
		string fbEmail = dict ["email"].ToString();

		Debug.LogError("DATA LOGIN CALLBACK ID " + fbId + " NAME " + fbName + " EMAIL " + fbEmail);

		ElvitroManager.userServices.AuthFacebook(fbId,accessToken,fbEmail,fbName);

		LoginCallBackAnalytic = "Logueo con facebook";
		originCallBackAnalytic  = "Facebook";
	}

	#endregion


	#region matchmaking-rejoin

	private void OnWebsocketMessageReceived(string message){
		Debug.Log (">>>>>> "+message);
		Hashtable hashtable = MiniJsonExtensions.hashtableFromJson(message);
		// Every message must carry a Command key. Each command below either moves the flow on or
		// ends it with an alert.
		string command = hashtable["Command"].ToString();
		if (command.Equals("Connected")){
			string lastPlayed = hashtable["RoomId"].ToString();
			// A last room id starting with "match_" means a match can be rejoined. The panel waits
			// for RejoinMatch or QuitMatch, and any other id goes straight to the shared room.
			if (lastPlayed.StartsWith("match_")){
				this.rejoinMatchId = lastPlayed;
				this.rejoinMatchPanel.SetActive(true);
				mmvc.spinner.SetActive (false);
			}
			else{
				Hashtable ht = new Hashtable ();
				ht.Add("Command","JoinRoom");
				ht.Add("RoomId",Online.NO_MANS_LAND_ID);
				Online.Send(ht);
			}
		}
		else if (command.Equals("ConnectFailed")){
			mmvc.spinner.SetActive (false);
			AlertViewController.Instance.Show (Localization.Instance.Localize("ConnectionFailed"), null, 0);
		}
		else if (command.Equals("JoinRoomFailed")){
			mmvc.spinner.SetActive (false);
			AlertViewController.Instance.Show (Localization.Instance.Localize("ConnectionFailed"), null, 0);
		}
		else if (command.Equals ("JoinRoomSuccess")) {
			SceneManager.LoadScene("OnlineOptions");
		}
		else if (command.Equals("Resynch")){			
			Data.Instance.online = true;
			Data.Instance.matchId = rejoinMatchId;
			Data.Instance.ht = (Hashtable) hashtable["Game"];
			Data.Instance.rejoining = true;
			SceneManager.LoadScene("Map");
		}
	}

	public void RejoinMatch(){
		AudioManager.instance.PlaySfx("snd_button");
		Hashtable ht = new Hashtable ();
		ht.Add("Command","Resynch");
		ht.Add("MatchId",rejoinMatchId);
		Online.Send(ht);
	}

	public void QuitMatch(){		
		AudioManager.instance.PlaySfx("snd_button");
		Hashtable ht = new Hashtable ();
		ht.Add("Command","JoinRoom");
		// Same request as the non-match branch of a Connected message, so quitting goes to the
		// shared room and JoinRoomSuccess follows.
		ht.Add("RoomId",Online.NO_MANS_LAND_ID);
		Online.Send (ht);
	}

	public void ConnectToBalancer(){
		Debug.Log(LoginMethodViewController.BALANCER_URL + "/serverIP");
		HTTPRequest webRequest = new HTTPRequest(new Uri(LoginMethodViewController.BALANCER_URL + "/serverIP"), BalancerCallback);
		webRequest.Send();
	}

	private void BalancerCallback (HTTPRequest request, HTTPResponse response) {		
		// A null response or any status other than 200 ends the flow with an alert and clears the
		// register flag.
		if (response != null && response.StatusCode == 200) {
			// The body is used as the server address without parsing. Online.GetURL in
			// CheckVersion depends on it, so this must run before the version check.
			Online.ServerIP = response.DataAsText;
			Debug.Log ("serverIP=" + Online.ServerIP);
			CheckVersion ();
		} else {
			SendGoogleAnalyticsServerEvent ("LoadBalancer not reached");
			Debug.Log(request.Exception);
			mmvc.spinner.SetActive (false);
			mmvc.userWantsToRegister = false;
			AlertViewController.Instance.Show (Localization.Instance.Localize("ConnectionFailed"), null, 0);
		}
	}

	private void CheckVersion(){		
		if (!isNetworkConnected) {
			Network.Connect(siteUrl);
			isNetworkConnected = true;
		}
			
		// With the constants above, the query is
		// realtime/verifyClientVersion?clientVersion=1.9&platform=android&game=teg.
		HTTPRequest webRequest = new HTTPRequest(new Uri(Online.GetURL("realtime/verifyClientVersion?clientVersion=" + LoginMethodViewController.VERSION + "&platform=" + LoginMethodViewController.PLATFORM + "&game=" + LoginMethodViewController.GAME)), VersionCallback);
		webRequest.Send();
	}

	private void VersionCallback (HTTPRequest request, HTTPResponse response) {	
		// No response means the game server was not reached, and it is handled like a failed
		// balancer call.
		if (response == null) {
			SendGoogleAnalyticsServerEvent ("Gameserver not reached");
			mmvc.spinner.SetActive (false);
			mmvc.userWantsToRegister = false;
			Debug.Log(request.Exception);
			AlertViewController.Instance.Show (Localization.Instance.Localize("ConnectionFailed"), null, 0);
		} else if (response != null && response.StatusCode == 200) {
			// Both update answers stop the flow and close the panel. They differ only in the
			// message and the flag passed to ShowUpdateAlert.
			if (response.DataAsText.Equals ("NeedToUpdateRequired")) {
				mmvc.spinner.SetActive (false);
				SendGoogleAnalyticsServerEvent ("Version need to Update");
				AlertViewController.Instance.ShowUpdateAlert(Localization.Instance.Localize("NewRequiredVersionMessage"), null, false);
				Close ();
				mmvc.darkBG.SetActive (false);

			} else if (response.DataAsText.Equals ("NeedToUpdateNotRequired")) {
				mmvc.spinner.SetActive (false);
				SendGoogleAnalyticsServerEvent ("Version mismatch");
				AlertViewController.Instance.ShowUpdateAlert(Localization.Instance.Localize("NewNotRequiredVersionMessage"), null, true);
				Close ();
				mmvc.darkBG.SetActive (false);			
			} else {				
				WantsToRegister();
				// Registration runs alone. Online play and the profile load run only when no
				// registration is pending.
				if(!mmvc.userWantsToRegister){ 					
					WantsToPlayOnline ();
					WantsToSeeProfile ();
				}
			}
			// Runs for every 200 answer, including both update answers.
			BugsBunnyManager.instance.GetNewData ();
		} else {
			mmvc.spinner.SetActive(false);
			mmvc.userWantsToRegister = false;
			AlertViewController.Instance.Show (Localization.Instance.Localize("ConnectionFailed"), null, 0);
		}
	}

	#endregion
}
