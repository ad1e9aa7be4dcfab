/*
 * Binds the music and effects sliders to AudioManager volumes and keeps them in PlayerPrefs. Start
 * restores the saved values, defaulting to 1, starts the game music, and picks screen and popup
 * labels from the scene. The Change methods store and apply a slider's current value.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeManager : MonoBehaviour {

	public Slider BgSlider;
	public Slider EffectsSlider;
	private string screen;
	private string popUp;
	
	void Start () {
		BgSlider.value = PlayerPrefs.GetFloat ("BGVolume", 1f);
		EffectsSlider.value = PlayerPrefs.GetFloat ("EffectsVolume", 1f);
		AudioManager.instance.bgmVolume = BgSlider.value;
		AudioManager.instance.sfxVolume = EffectsSlider.value;
		AudioManager.instance.PlayBgm ("game_music");
		// The "Menu" scene uses the main-menu and sound-popup labels. Any other scene uses the
		// options popup, with an online or local map screen chosen by Data.Instance.online.
		if(Application.loadedLevelName == "Menu")
		{
			screen = DesignEventsSender.instance.MAIN_MENU_SCREEN;
			popUp = DesignEventsSender.instance.SOUND_POPUP;
		}
		else
		{
			popUp = DesignEventsSender.instance.OPTIONS_POPUP;
			if(Data.Instance.online)
				screen = DesignEventsSender.instance.IN_GAME_ONLINE_MAP_SCREEN;
			else
				screen = DesignEventsSender.instance.IN_GAME_LOCAL_MAP_SCREEN;
		}
	}

	public void SendDesignEventVolume(bool isMusic)
	{
	}
	
	/// <summary>
	/// Saves the slider value before applying it, so the next Start restores the same volume.
	/// </summary>
	public void ChangeBGVolume()
	{
		PlayerPrefs.SetFloat ("BGVolume", BgSlider.value);
		AudioManager.instance.bgmVolume = BgSlider.value;
	}

	public void ChangeEffectsVolume()
	{
		PlayerPrefs.SetFloat ("EffectsVolume", EffectsSlider.value);
		AudioManager.instance.sfxVolume = EffectsSlider.value;
	}
}
