/*
 * Plays sound effects, UI sounds, positional one-shots and looping music from a list of sound
 * entries looked up by string id, and sets mixer volumes that are saved in PlayerPrefs. Ready
 * builds the id-to-entry map and then reapplies the stored volumes. Every play call goes through
 * that map and logs a warning for an unknown id. Effects and UI sounds are one-shots on their own
 * sources. Music uses a single source whose clip changes are faded by one coroutine, held in
 * musicFadeCoroutine, which PlayMusic and StopMusic stop before starting anything new.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Foundation;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : SingletonManaged<AudioManager>
{
    [Header("Mixer")]
    [SerializeField] private AudioMixer audioMixer;

    [Header("Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioSource uiSource;

    [Header("Sounds")]
    [SerializeField] private Sound[] sounds;

    [Header("Settings")]
    [SerializeField] private float musicFadeDuration = 0.5f;

    /// <summary>
    /// Filled by BuildSoundMap. Only entries with a non-blank id and a clip are added, so a lookup
    /// for any other entry fails with a warning.
    /// </summary>
    private readonly Dictionary<string, Sound> soundMap = new Dictionary<string, Sound>();
    /// <summary>
    /// Holds the running music fade. A fade sets it back to null when it finishes, and the
    /// same-clip check in PlayMusic relies on that.
    /// </summary>
    private Coroutine musicFadeCoroutine;

    private const string MasterVolumeKey = "audio_master";
    private const string MusicVolumeKey = "audio_music";
    private const string SfxVolumeKey = "audio_sfx";

    protected override void Ready()
    {
        BuildSoundMap();
        LoadVolumes();
    }

    private void BuildSoundMap()
    {
        soundMap.Clear();

        foreach (Sound sound in sounds)
        {
            if (sound == null)
                continue;

            if (string.IsNullOrWhiteSpace(sound.id))
                continue;

            if (sound.clip == null)
                continue;

            // TryAdd keeps the first entry for an id; a later entry with the same id is logged and
            // ignored.
            if (!soundMap.TryAdd(sound.id, sound))
            {
                Debug.LogWarning($"[AudioManager] Duplicate sound id: {sound.id}", this);
            }
        }
    }

    // SFX

    public void Play(string id)
    {
        PlayOnSource(sfxSource, id);
    }

    // UI

    public void PlayUI(string id)
    {
        PlayOnSource(uiSource, id);
    }

    // 3D

    public void PlayAt(string id, Vector3 position)
    {
        if (!soundMap.TryGetValue(id, out Sound sound))
        {
            Debug.LogWarning($"[AudioManager] Sound not found: {id}", this);
            return;
        }

        // Plays through a temporary source that Unity creates at the position, so the entry's
        // pitch and randomPitch are not applied here.
        AudioSource.PlayClipAtPoint(sound.clip, position, sound.volume);
    }

    private void PlayOnSource(AudioSource source, string id)
    {
        // A missing source skips the sound silently, without the not-found warning.
        if (source == null)
            return;

        if (!soundMap.TryGetValue(id, out Sound sound))
        {
            Debug.LogWarning($"[AudioManager] Sound not found: {id}", this);
            return;
        }

        // Pitch is set on the shared source before each shot, offset by a random value in
        // [-randomPitch, randomPitch]. For pitch 1 and randomPitch 0.1, the result lands between
        // 0.9 and 1.1.
        source.pitch = sound.pitch + Random.Range(-sound.randomPitch, sound.randomPitch);
        source.PlayOneShot(sound.clip, sound.volume);
    }

    // Music

    public void PlayMusic(string id, bool fade = true)
    {
        if (!soundMap.TryGetValue(id, out Sound sound))
        {
            Debug.LogWarning($"[AudioManager] Music not found: {id}", this);
            return;
        }

        // Asking for the music that is already playing does nothing and doesn't restart it,
        // unless a running fade is about to stop or replace it.
        if (musicSource.clip == sound.clip && musicSource.isPlaying && musicFadeCoroutine == null)
            return;

        // Any running fade is stopped first, so two fades never write the music volume at the same
        // time.
        if (musicFadeCoroutine != null)
            StopCoroutine(musicFadeCoroutine);

        if (fade)
        {
            musicFadeCoroutine = StartCoroutine(FadeToMusic(sound));
        }
        else
        {
            SetMusicInstant(sound);
        }
    }

    public void StopMusic(bool fade = true)
    {
        if (musicFadeCoroutine != null)
            StopCoroutine(musicFadeCoroutine);

        if (fade)
        {
            musicFadeCoroutine = StartCoroutine(FadeOutMusic());
        }
        else
        {
            musicSource.Stop();
        }
    }

    private void SetMusicInstant(Sound sound)
    {
        musicSource.clip = sound.clip;
        musicSource.volume = sound.volume;
        musicSource.pitch = sound.pitch;
        musicSource.loop = true;
        musicSource.Play();
    }

    private IEnumerator FadeToMusic(Sound sound)
    {
        // The fade uses unscaled time, so it also runs while Time.timeScale is 0. With a duration
        // of 0.5 and a start volume of 0.8, the volume is 0.4 after 0.25 s. A duration of 0 or
        // less skips both loops and swaps the clip at once.
        float startVolume = musicSource.volume;

        // fade out
        float t = 0f;
        while (t < musicFadeDuration)
        {
            musicSource.volume = Mathf.Lerp(startVolume, 0f, t / musicFadeDuration);
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        musicSource.Stop();

        // swap clip
        musicSource.clip = sound.clip;
        musicSource.pitch = sound.pitch;
        musicSource.loop = true;
        musicSource.Play();

        // fade in
        t = 0f;
        while (t < musicFadeDuration)
        {
            musicSource.volume = Mathf.Lerp(0f, sound.volume, t / musicFadeDuration);
            yield return null;
            t += Time.unscaledDeltaTime;
        }

        // The loop exits before t reaches the duration, so the target volume is set exactly here.
        // Clearing the field marks the music as no longer fading.
        musicSource.volume = sound.volume;
        musicFadeCoroutine = null;
    }

    private IEnumerator FadeOutMusic()
    {
        float startVolume = musicSource.volume;

        for (float t = 0f; t < musicFadeDuration; t += Time.unscaledDeltaTime)
        {
            musicSource.volume = Mathf.Lerp(startVolume, 0f, t / musicFadeDuration);
            yield return null;
        }

        musicSource.Stop();
        // Restores the pre-fade level on the stopped source, so its volume is not left near zero
        // after the fade-out.
        musicSource.volume = startVolume;
        musicFadeCoroutine = null;
    }

    // Volume

    public void SetMasterVolume(float value)
    {
        SetMixerVolume("MasterVolume", value);
        // PlayerPrefs gets the value as passed. Clamping to 0–1 happens only on the copy sent to
        // the mixer, and the value is stored even when no mixer is assigned.
        PlayerPrefs.SetFloat(MasterVolumeKey, value);
    }

    public void SetMusicVolume(float value)
    {
        SetMixerVolume("MusicVolume", value);
        PlayerPrefs.SetFloat(MusicVolumeKey, value);
    }

    public void SetSfxVolume(float value)
    {
        SetMixerVolume("SfxVolume", value);
        PlayerPrefs.SetFloat(SfxVolumeKey, value);
    }

    private void LoadVolumes()
    {
        // Missing keys default to 1, which SetMixerVolume turns into 0 dB.
        SetMasterVolume(PlayerPrefs.GetFloat(MasterVolumeKey, 1f));
        SetMusicVolume(PlayerPrefs.GetFloat(MusicVolumeKey, 1f));
        SetSfxVolume(PlayerPrefs.GetFloat(SfxVolumeKey, 1f));
    }

    private void SetMixerVolume(string parameterName, float value)
    {
        value = Mathf.Clamp01(value);

        if (audioMixer == null)
            return;

        // Converts a linear 0–1 value to decibels: 0.5 gives about -6 dB and 1 gives 0 dB. Values
        // at or below 0.0001 are pinned to -80 dB, which also avoids Log10(0). The parameter name
        // must be exposed in the mixer for SetFloat to take effect.
        float dB = value <= 0.0001f ? -80f : Mathf.Log10(value) * 20f;
        audioMixer.SetFloat(parameterName, dB);
    }

    // ===== Sound data =====

    [System.Serializable]
    public class Sound
    {
        public string id;
        public AudioClip clip;

        /// <summary>
        /// Range attributes limit only the Inspector sliders. With pitch 1.5 and randomPitch 0.3, a
        /// played pitch can reach 1.8.
        /// </summary>
        [Range(0f, 1f)] public float volume = 1f;
        [Range(0.5f, 1.5f)] public float pitch = 1f;
        [Range(0f, 0.3f)] public float randomPitch = 0f;
    }
}
