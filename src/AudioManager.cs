using UnityEngine;

/// <summary>
/// Plays the music and the sound effects, by clip name loaded from Resources. One source loops the
/// music, the other plays effects; the volumes come from the options sliders (VolumeManager).
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
	private AudioSource bgmSource;
	private AudioSource sfxSource;
	private float _bgmVolume = 1f;
	private float _sfxVolume = 1f;
	// The effect last started by PlaySfx and when it ends, by its clip length.
	private string lastSfxName;
	private float lastSfxEndTime;

	public float bgmVolume {
		get { return _bgmVolume; }
		set {
			_bgmVolume = value;
			if (bgmSource != null) {
				bgmSource.volume = value;
			}
		}
	}

	public float sfxVolume {
		get { return _sfxVolume; }
		set {
			_sfxVolume = value;
			if (sfxSource != null) {
				sfxSource.volume = value;
			}
		}
	}

	void Awake() {
		bgmSource = gameObject.AddComponent<AudioSource>();
		bgmSource.loop = true;
		sfxSource = gameObject.AddComponent<AudioSource>();
		sfxSource.loop = false;
		// Saved volumes apply from the start, before any options screen sets them.
		bgmVolume = PlayerPrefs.GetFloat("BGVolume", 1f);
		sfxVolume = PlayerPrefs.GetFloat("EffectsVolume", 1f);
	}

	/// <summary>
	/// Starts the music clip, looping; asking for the clip already playing does not restart it.
	/// </summary>
	public void PlayBgm(string clipName) {
		if (bgmSource.isPlaying && bgmSource.clip != null && bgmSource.clip.name == clipName) {
			return;
		}
		AudioClip clip = LoadClip(clipName);
		if (clip == null) {
			return;
		}
		bgmSource.clip = clip;
		bgmSource.volume = bgmVolume;
		bgmSource.Play();
	}

	/// <summary>
	/// Plays an effect, unless the same effect started by PlaySfx is still playing (within its clip
	/// length), so repeated calls do not stack.
	/// </summary>
	public void PlaySfx(string clipName) {
		if (clipName == lastSfxName && Time.unscaledTime < lastSfxEndTime) {
			return;
		}
		AudioClip clip = LoadClip(clipName);
		if (clip == null) {
			return;
		}
		lastSfxName = clipName;
		lastSfxEndTime = Time.unscaledTime + clip.length;
		sfxSource.PlayOneShot(clip);
	}

	/// <summary>
	/// Plays an effect even while it is already playing, e.g. one footstep per troop added.
	/// </summary>
	public void ForcePlaySfx(string clipName) {
		AudioClip clip = LoadClip(clipName);
		if (clip == null) {
			return;
		}
		sfxSource.PlayOneShot(clip);
	}

	private AudioClip LoadClip(string clipName) {
		AudioClip clip = Resources.Load<AudioClip>(clipName);
		if (clip == null) {
			Debug.LogWarning("Audio clip " + clipName + " not found");
		}
		return clip;
	}
}
