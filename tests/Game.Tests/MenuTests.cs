using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void SplashOpensMenuWhoseEscapeClosesPopupsThenQuits ()
	{
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		var menu = Object.FindObjectOfType<MainMenuViewController> ();
		Assert.NotNull (menu);

		// No server is up: Play Online shows the no-internet alert.
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOnline");
		var login = Play.Find<LoginMethodViewController> ();
		Assert.True (login.errorPanel.activeSelf);
		Assert.Equal ("No hay conexión a internet", login.errorText.text);

		Play.Run ("key Escape");
		Assert.False (login.errorPanel.activeSelf);
		Assert.False (Application.quitRequested);
		Play.Run ("key Escape");
		Assert.True (Application.quitRequested);
	}
}
