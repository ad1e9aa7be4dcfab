/*
 * Drives the menu's account flows against the test server. Each test builds the menu with Menu. It
 * then chains helpers that type into the login view and call its methods by name through Play.Run,
 * and waits on visible state with ServerFixture.Until. The constructor brings the server up and
 * Dispose takes it down, so every test starts with a running server. Dispose also clears the
 * environment settings some tests change. Registering does not log in, so tests register first and
 * log in afterwards. LogIn and Reloaded wait for a menu instance other than the one present before
 * the login.
 */
using System;
using System.Text.RegularExpressions;
using DorvaVia;
using UnityEngine;
using Xunit;

/// <summary>Registering, logging in and out, the password reset, Facebook, and the token checks, from the menu.</summary>
public class AccountTests : IDisposable
{
	public AccountTests ()
	{
		// xUnit builds a new instance of the class for each test, so this start and the stop in
		// Dispose bracket every single test.
		ServerFixture.Up ();
	}

	public void Dispose ()
	{
		ServerFixture.Down ();
		// Clearing these keeps one test's FB test identity or shortened token lifetime from
		// carrying into the next test.
		foreach (string setting in new[] { "FB_TEST_ID", "FB_TEST_NAME", "FB_TEST_EMAIL", "TOKEN_LIFETIME_SECONDS" })
			Environment.SetEnvironmentVariable (setting, null);
	}

	/// <summary>The menu once the server's start-up answers are in, the news closed.</summary>
	internal static MainMenuViewController Menu ()
	{
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		// The wait covers three things: the tournament preference being stored, the achievements
		// being loaded and the news banner being shown. The news popup is closed only once its
		// banner is active.
		Assert.True (ServerFixture.Until (() => PlayerPrefs.HasKey ("MonthlyTournament") && AchievementManager.Instance.achievements != null
			&& Play.Find<NewsPopUp> ().BannerPopUp.activeSelf));
		Play.Run ("call NewsPopUp.Close");
		return MainMenuViewController.Instance;
	}

	/// <summary>Registers a new account through the register panel; returns its e-mail.</summary>
	internal static string Register (string password = "secreto1")
	{
		string email = "u" + Guid.NewGuid ().ToString ("N").Substring (0, 12) + "@example.com";
		RegisterForm (email, password);
		// Success is the register-success panel becoming active. Escape then dismisses it so the
		// next step starts from the menu.
		Assert.True (ServerFixture.Until (() => Play.Find<LoginMethodViewController> ().successfullRegisterPanel.activeSelf));
		Play.Run ("key Escape");
		return email;
	}

	/// <summary>Fills in and sends the register panel.</summary>
	static void RegisterForm (string email, string password)
	{
		// No answer is awaited here. Callers then wait for either the success panel, as Register
		// does, or the error panel through LoginError.
		Play.Run ("call MainMenuViewController.Profile", "call LoginMethodViewController.OpenRegisterPanel",
			"type LoginMethodViewController.RegMailInput " + email, "type LoginMethodViewController.RegPassInput " + password,
			"type LoginMethodViewController.RegRePassinput " + password, "call LoginMethodViewController.RegisterWithEmail");
	}

	/// <summary>Logs in from the profile button: the menu loads again, logged in, with the avatar.</summary>
	internal static MainMenuViewController LogIn (string email, string password = "secreto1")
	{
		// Kept because a successful login loads the menu again, and Reloaded must tell the new
		// instance from this one.
		MainMenuViewController before = MainMenuViewController.Instance;
		Play.Run ("call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput " + email,
			"type LoginMethodViewController.passInput " + password, "call LoginMethodViewController.LoginWithEmail");
		return Reloaded (before);
	}

	/// <summary>The menu once loaded again after a login, with the avatar shown.</summary>
	internal static MainMenuViewController Reloaded (MainMenuViewController before)
	{
		// A new instance alone is not enough: the wait also needs the avatar sprite to be set
		// before the menu is returned.
		Assert.True (ServerFixture.Until (() => MainMenuViewController.Instance != null && MainMenuViewController.Instance != before
			&& MainMenuViewController.Instance.PlayerAvatar.sprite != null));
		return MainMenuViewController.Instance;
	}

	/// <summary>Records points for the logged-in player, as the end of a match does.</summary>
	internal static void SavePoints (int points)
	{
		bool saved = false;
		// Subscribed before the call so that a quick success cannot be missed.
		ElvitroManager.tournamentServices.onSavePointsSuccessfull += () => saved = true;
		// The player id is read from the preferences a login writes, so a login must come before
		// this call.
		ElvitroManager.tournamentServices.SavePoints (PlayerPrefs.GetString ("PlayerID"), points);
		Assert.True (ServerFixture.Until (() => saved));
	}

	/// <summary>
	/// Waits for the login view's error panel and returns the view so callers can read its
	/// errorText. The assertion fails the test if the panel never shows.
	/// </summary>
	static LoginMethodViewController LoginError ()
	{
		var login = Play.Find<LoginMethodViewController> ();
		Assert.True (ServerFixture.Until (() => login.errorPanel.activeSelf));
		return login;
	}

	[Fact]
	public void RegisterChecksTheFormThenCreatesTheAccount ()
	{
		Menu ();
		// Three invalid forms are tried in turn, and the register button must stay disabled for
		// each. The first has an incomplete address and a three-letter password, the second
		// mismatched passwords, the third both passwords empty.
		Play.Run ("call MainMenuViewController.Profile", "call LoginMethodViewController.OpenRegisterPanel",
			"type LoginMethodViewController.RegMailInput ana@example", "type LoginMethodViewController.RegPassInput uno",
			"type LoginMethodViewController.RegRePassinput uno");
		var login = Play.Find<LoginMethodViewController> ();
		Assert.False (login.registerButton.interactable);
		Play.Run ("type LoginMethodViewController.RegMailInput ana@example.com", "type LoginMethodViewController.RegRePassinput dos");
		Assert.False (login.registerButton.interactable);
		Play.Run ("type LoginMethodViewController.RegPassInput", "type LoginMethodViewController.RegRePassinput");
		Assert.False (login.registerButton.interactable);
		Play.Run ("key Escape");

		string email = Register ();
		// The local user data holds the new address, yet no PlayerID is stored: registering does
		// not log the player in.
		Assert.Equal (email, Singleton<UserData>.instance.GetUser ().email);
		Assert.False (PlayerPrefs.HasKey ("PlayerID"));
	}

	[Fact]
	public void LogInShowsTheHeaderWithNameAndAvatar ()
	{
		Menu ();
		string email = Register ();
		MainMenuViewController menu = LogIn (email);
		Assert.True (menu.logged.activeSelf);
		Assert.False (menu.profileButton.activeSelf);
		Assert.Equal (email.Substring (0, email.IndexOf ('@')), menu.userName.text);
		Assert.Equal (email, PlayerPrefs.GetString ("PlayerEmail"));
		Assert.NotEmpty (PlayerPrefs.GetString (ElvitroManager.TOKEN_PREFS_KEY));
	}

	[Fact]
	public void ResetPasswordSendsANewOne ()
	{
		Menu ();
		string email = Register ();
		var login = Play.Find<LoginMethodViewController> ();
		// The server prints the new password while the reset runs. The printed output is captured
		// here and parsed below.
		string printed = ServerFixture.Printed (() => {
			Play.Run ("call MainMenuViewController.Profile", "call LoginMethodViewController.OpenResetPasswordPanel",
				"type LoginMethodViewController.resetPasswordInput " + email, "call LoginMethodViewController.SendResetPassEmail");
			// The confirmation also arrives on the error panel, so LoginError is what waits for
			// it.
			LoginError ();
		});
		Assert.Equal ("Te enviamos una nueva contraseña por e-mail", login.errorText.text);
		Play.Run ("key Escape");
		// Group 1 is the run of word characters after the "new password for <email>: " prefix.
		// Logging in with that password proves the reset changed it.
		LogIn (email, Regex.Match (printed, "new password for " + email + ": (\\w+)").Groups [1].Value);
	}

	[Fact]
	public void LogOutFromTheMenuAndFromTheProfile ()
	{
		Menu ();
		string email = Register ();
		LogIn (email);
		// The first logout path is from the menu header. It must clear both the stored PlayerID
		// and the local user.
		Play.Run ("call MainMenuViewController.CloseSession");
		MainMenuViewController menu = MainMenuViewController.Instance;
		Assert.False (menu.logged.activeSelf);
		Assert.True (menu.profileButton.activeSelf);
		Assert.False (PlayerPrefs.HasKey ("PlayerID"));
		Assert.Null (Singleton<UserData>.instance.GetUser ());

		LogIn (email);
		Play.Run ("call MainMenuViewController.Profile");
		// The null-conditional is needed because the profile view's instance does not exist until
		// its screen has loaded.
		Assert.True (ServerFixture.Until (() => ProfileViewController.Instance?.email.text == email));
		Play.Run ("call ProfileViewController.OpenClosePanel", "call ProfileViewController.CloseSession");
		Assert.True (ServerFixture.Until (() => MainMenuViewController.Instance != null));
		// Gives the reloaded menu a second before its header is checked.
		Play.Run ("wait 1");
		Assert.False (MainMenuViewController.Instance.logged.activeSelf);
		Assert.False (PlayerPrefs.HasKey ("PlayerID"));
	}

	[Fact]
	public void FacebookLogsInTheTestIdentityElseIsCancelled ()
	{
		string id = Guid.NewGuid ().ToString ("N").Substring (0, 12);
		// The FB login here takes its id, name and e-mail from these three variables, as the
		// checks on the header and preferences below show.
		Environment.SetEnvironmentVariable ("FB_TEST_ID", id);
		Environment.SetEnvironmentVariable ("FB_TEST_NAME", "Bruno Díaz");
		Environment.SetEnvironmentVariable ("FB_TEST_EMAIL", id + "@example.com");
		MainMenuViewController menu = Menu ();
		Play.Run ("call MainMenuViewController.Profile", "call LoginMethodViewController.LoginWithFB");
		Reloaded (menu);
		Assert.Equal ("Bruno Díaz", MainMenuViewController.Instance.userName.text);
		Assert.Equal (id + "@example.com", PlayerPrefs.GetString ("PlayerEmail"));

		// Without an id the FB login ends cancelled, and no player id is stored.
		Environment.SetEnvironmentVariable ("FB_TEST_ID", null);
		Play.Run ("call MainMenuViewController.CloseSession");
		string printed = ServerFixture.Printed (() => Play.Run ("call MainMenuViewController.Profile", "call LoginMethodViewController.LoginWithFB"));
		Assert.Contains ("Login cancelled by Player", printed);
		Assert.False (PlayerPrefs.HasKey ("PlayerID"));
	}

	[Fact]
	public void AnExpiredTokenIsRenewedAndTheCallSentAgain ()
	{
		// A one-second token lifetime, followed by a 1.5 s sleep, makes the token already expired
		// by the time the ranking is asked for.
		Environment.SetEnvironmentVariable ("TOKEN_LIFETIME_SECONDS", "1");
		Menu ();
		LogIn (Register ());
		SavePoints (7);
		string token = PlayerPrefs.GetString (ElvitroManager.TOKEN_PREFS_KEY);
		System.Threading.Thread.Sleep (1500);

		Play.Run ("call MainMenuViewController.ShowRankingPanel");
		var rank = MainMenuViewController.Instance.PlayerRankPrefabs [0];
		// The ranking still shows the 7 points saved earlier. The stored token has changed and the
		// player is still logged in, so the expired call was renewed and sent again.
		Assert.True (ServerFixture.Until (() => rank.PlayerPoints.text == "7"));
		Assert.NotEqual (token, PlayerPrefs.GetString (ElvitroManager.TOKEN_PREFS_KEY));
		Assert.True (PlayerPrefs.HasKey ("PlayerID"));
	}

	[Fact]
	public void AnUnauthorizedAnswerLogsOut ()
	{
		Menu ();
		LogIn (Register ());
		// A token the server never issued draws an unauthorized answer. The client then drops the
		// PlayerID and the token and hides the logged-in header.
		PlayerPrefs.SetString (ElvitroManager.TOKEN_PREFS_KEY, "forgotten");
		Play.Run ("call MainMenuViewController.ShowRankingPanel");
		Assert.True (ServerFixture.Until (() => !PlayerPrefs.HasKey ("PlayerID")));
		Assert.False (MainMenuViewController.Instance.logged.activeSelf);
		Assert.False (PlayerPrefs.HasKey (ElvitroManager.TOKEN_PREFS_KEY));
	}

	[Fact]
	public void AWrongPasswordOrAnEmptyFormShowsTheError ()
	{
		Menu ();
		string email = Register ();
		Play.Run ("call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput " + email,
			"type LoginMethodViewController.passInput otra", "call LoginMethodViewController.LoginWithEmail");
		var login = LoginError ();
		Assert.Equal ("Usuario o contraseña incorrectos", login.errorText.text);
		// A plain wrong password does not offer the restore button. Compare the FB account case
		// further down, which does.
		Assert.False (login.restorePasswordButton.activeSelf);

		// An empty e-mail field and a reset for an unknown address each produce their own message.
		Play.Run ("key Escape", "call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput", "call LoginMethodViewController.LoginWithEmail");
		Assert.Equal ("Ocurrió un error, probá más tarde", LoginError ().errorText.text);
		Play.Run ("key Escape", "call MainMenuViewController.Profile", "call LoginMethodViewController.OpenResetPasswordPanel",
			"type LoginMethodViewController.resetPasswordInput nadie@example.com", "call LoginMethodViewController.SendResetPassEmail");
		Assert.Equal ("El e-mail no es válido", LoginError ().errorText.text);
		Assert.False (PlayerPrefs.HasKey ("PlayerID"));
	}

	[Fact]
	public void ALoginOrAResetSentAsTheNetworkDropsShowsTheError ()
	{
		Menu ();
		Play.Run ("call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput ana@example.com", "type LoginMethodViewController.passInput secreto1");
		// The form is filled while the server is up and the server is stopped just before sending.
		// The spinner must be hidden again after the failure.
		ServerFixture.Down ();
		Play.Run ("call LoginMethodViewController.LoginWithEmail");
		Assert.Equal ("Ocurrió un error, probá más tarde", LoginError ().errorText.text);
		Assert.False (MainMenuViewController.Instance.spinner.activeSelf);

		// Brought back up so the panel can be opened, then stopped again right before the reset
		// request is sent.
		ServerFixture.Up ();
		Play.Run ("key Escape", "call MainMenuViewController.Profile", "call LoginMethodViewController.OpenResetPasswordPanel",
			"type LoginMethodViewController.resetPasswordInput ana@example.com");
		ServerFixture.Down ();
		Play.Run ("call LoginMethodViewController.SendResetPassEmail");
		Assert.Equal ("Ocurrió un error, probá más tarde", LoginError ().errorText.text);
		Assert.False (MainMenuViewController.Instance.spinner.activeSelf);
	}

	[Fact]
	public void TheNetworkDroppingRightAfterTheLoginAnswerShowsTheError ()
	{
		Menu ();
		string email = Register ();
		bool drop = false;
		// The handler clears drop after firing, so at most one login per arming is affected.
		ElvitroManager.userServices.onAuthSuccessfull += (user, code) => { if (drop) ServerFixture.Down (); drop = false; };
		// The menu loads again: its login view hears the login answer after the handler above.
		LogIn (email);
		Play.Run ("call MainMenuViewController.CloseSession", "call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput " + email,
			"type LoginMethodViewController.passInput secreto1");
		// Armed only now, so the LogIn above completes normally and only this second login loses
		// the network after its successful answer.
		drop = true;
		Play.Run ("call LoginMethodViewController.LoginWithEmail");
		Assert.Equal ("Ocurrió un error, probá más tarde", LoginError ().errorText.text);
		Assert.False (MainMenuViewController.Instance.spinner.activeSelf);
	}

	[Fact]
	public void ATakenEmailOrAFacebookAccountWithoutPasswordIsAConflict ()
	{
		string id = Guid.NewGuid ().ToString ("N").Substring (0, 12);
		Environment.SetEnvironmentVariable ("FB_TEST_ID", id);
		MainMenuViewController menu = Menu ();
		Play.Run ("call MainMenuViewController.Profile", "call LoginMethodViewController.LoginWithFB");
		Reloaded (menu);
		Play.Run ("call MainMenuViewController.CloseSession");

		// The FB account was given this address built from its id, as the conflict below shows;
		// FB_TEST_EMAIL is unset in this test.
		string email = id + "@facebook.test";
		RegisterForm (email, "secreto1");
		var login = LoginError ();
		Assert.Equal ("Ese e-mail ya está registrado", login.errorText.text);

		// The Facebook account has no password yet: the error offers to reset it.
		Play.Run ("key Escape", "call MainMenuViewController.Profile", "type LoginMethodViewController.mailInput " + email,
			"type LoginMethodViewController.passInput secreto1", "call LoginMethodViewController.LoginWithEmail");
		Assert.True (ServerFixture.Until (() => login.restorePasswordButton.activeSelf));
		Assert.Equal ("Cambiamos nuestras políticas: por favor restablecé tu contraseña", login.errorText.text);
		// The restore button sends a new password for that address, as its confirmation text
		// shows.
		Play.Run ("call LoginMethodViewController.RestorePasswordButtonAction");
		Assert.True (ServerFixture.Until (() => login.errorText.text == "Te enviamos una nueva contraseña por e-mail"));
	}

	[Fact]
	public void ARefusedRegistrationIsNotSentAgainByTheNextLogin ()
	{
		Menu ();
		string email = Register ();
		// Registering the same address a second time is refused with an error.
		RegisterForm (email, "secreto1");
		LoginError ();
		Play.Run ("key Escape");
		LogIn (email);
		// Gives time for any leftover registration to be sent after the login. Neither the error
		// panel nor the register flag may come back.
		Play.Run ("wait 2");
		Assert.False (Play.Find<LoginMethodViewController> ().errorPanel.activeSelf);
		Assert.False (MainMenuViewController.Instance.userWantsToRegister);

		// Nor one that could not reach the server.
		Play.Run ("call MainMenuViewController.CloseSession", "call MainMenuViewController.Profile", "call LoginMethodViewController.OpenRegisterPanel",
			"type LoginMethodViewController.RegMailInput otra" + email, "type LoginMethodViewController.RegPassInput secreto1",
			"type LoginMethodViewController.RegRePassinput secreto1");
		ServerFixture.Down ();
		Play.Run ("call LoginMethodViewController.RegisterWithEmail");
		Assert.True (ServerFixture.Until (() => AlertViewController.Instance.alertObject.activeSelf));
		ServerFixture.Up ();
		Play.Run ("call AlertViewController.Close", "key Escape");
		LogIn (email);
		Assert.False (MainMenuViewController.Instance.userWantsToRegister);
	}
}
