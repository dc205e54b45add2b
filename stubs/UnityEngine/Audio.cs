// Stand-in for Unity's AudioSource and AudioClip: sounds that start go to the stand-in speaker.
namespace UnityEngine
{
    /// <summary>A sound asset (no samples).</summary>
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    /// <summary>
    /// Plays clips. A started sound is printed by <see cref="StandIn.Speaker"/>; a looping clip plays
    /// until stopped, another one until its length has passed on the engine clock.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        private bool playing;
        private double endTime;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }

        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }

        public float pitch { get => m_Pitch; set => m_Pitch = value; }

        public bool loop { get => m_Loop; set => m_Loop = value; }

        public bool isPlaying => playing && (m_Loop || Time.UnscaledTimeExact < endTime);

        public void Play()
        {
            if (m_Clip is null || !isActiveAndEnabled)
            {
                return;
            }

            playing = true;
            endTime = Time.UnscaledTimeExact + m_Clip.length / Mathf.Max(0.01f, Mathf.Abs(m_Pitch));
            StandIn.Speaker.Play(m_Clip);
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip is null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }

            if (isActiveAndEnabled)
            {
                StandIn.Speaker.Play(clip);
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip is not null)
            {
                StandIn.Speaker.Play(clip);
            }
        }

        private void OnDisable() => playing = false;
    }
}
