// Stands in for Unity's AudioSource. There is no sound device: playing prints a log line with the
// clip's name and volume, and the source counts as playing until it is stopped.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private int m_Priority = 128;
        private bool playing;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        /// <summary>Kept between 0 and 1.</summary>
        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public int priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled || m_Clip == null) return;
            // Unlike Unity, where a clip that does not loop stops by itself and disabling the
            // source stops it, here nothing is heard: a log line is written and the source counts
            // as playing until Stop is called, even across being disabled and enabled again.
            playing = true;
            Report(m_Clip, m_Volume);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!isActiveAndEnabled || clip == null) return;
            Report(clip, m_Volume * volumeScale);
        }

        public void Stop()
        {
            playing = false;
        }

        private void Report(AudioClip played, float playedVolume)
        {
            Debug.Log("[audio] play " + played.name + " volume " +
                      playedVolume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) +
                      (m_Mute ? " (muted)" : "") + (m_Loop ? " loop" : ""));
        }
    }
}
