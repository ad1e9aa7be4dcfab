/*
 * Checks the main menu with no server running. The splash's load opens the menu, and Play Online
 * shows the no-connection error. Escape first closes an open popup and only a second press asks
 * the application to quit. Volumes set in the sound panel carry into a game's Map scene.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void SplashOpensMenuWhoseEscapeClosesPopupsThenQuits ()
	{
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load");
		// Object here is UnityEngine.Object, brought in by the using directive.
		var menu = Object.FindObjectOfType<MainMenuViewController> ();
		Assert.NotNull (menu);

		// No server is up: Play Online shows the no-internet alert.
		Play.Run ("call MainMenuViewController.Play", "call MainMenuViewController.PlayOnline");
		var login = Play.Find<LoginMethodViewController> ();
		Assert.True (login.errorPanel.activeSelf);
		Assert.Equal ("No hay conexión a internet", login.errorText.text);

		Play.Run ("key Escape");
		Assert.False (login.errorPanel.activeSelf);
		// The first Escape only closes the panel. Quitting is requested only once nothing is open.
		Assert.False (Application.quitRequested);
		Play.Run ("key Escape");
		Assert.True (Application.quitRequested);
	}

	[Fact]
	public void SoundPanelVolumesHoldInTheNextGame ()
	{
		Play.Start ();
		Play.Run ("call LoadMainMenuAfterSplash.load", "press Sound", "call MusicVolume/Slider.set_value 0.3", "call EffectsVolume/Slider.set_value 0.6",
			"press CloseSound", "press Play", "press PlayOffline", "call OfflineGameOptionsViewController.StartGame");
		var volume = Play.Find<VolumeManager> ();
		Assert.Equal ("Map", UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name);
		// The tuples check the new scene's sliders and the audio manager's stored volumes
		// together, both music and effects.
		Assert.Equal ((0.3f, 0.6f), (volume.BgSlider.value, volume.EffectsSlider.value));
		Assert.Equal ((0.3f, 0.6f), (AudioManager.instance.bgmVolume, AudioManager.instance.sfxVolume));
	}
}
