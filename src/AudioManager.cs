using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The one place sounds are played from: named sound effects, the music track, and the sound and
/// music switches of the settings screen, which are kept in PlayerPrefs. Sound off mutes the
/// whole listener; music off only stops the music track.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public enum SoundType
    {
        NONE,
        UI_Select,
        UI_Button_Back,
        UI_WooshIn,
        UI_Error,
        CoinPickup,
        ShieldPickupOff,
        PlayerScream,
        ShortScream,
        PlayerHurt,
        PresentAwardMedium,
        PresentAwardLarge
    }

    [Serializable]
    public class SoundClips
    {
        public SoundType type;
        public AudioClip[] clips;
        public float volume = 1f;
    }

    public static AudioManager instance;

    const string SOUND_KEY = "SoundEnabled";
    const string MUSIC_KEY = "MusicEnabled";

    public GameObject ambience;
    public AudioSource music;
    public SoundClips[] sounds;
    [Tooltip("How many flat (non-spatial) sounds can play at once.")]
    public int voices = 6;
    [Tooltip("Music volume, as a fraction, while dipped under a prize jingle.")]
    public float dipVolume = 0.2f;
    public float dipDuration = 2f;

    [NonSerialized] public bool musicEnabled = true;
    bool soundEnabled = true;
    bool musicStarted;
    float musicVolume = 1f;

    readonly Dictionary<SoundType, AudioClip[]> clipArrays = new Dictionary<SoundType, AudioClip[]>();
    readonly Dictionary<SoundType, float> volumes = new Dictionary<SoundType, float>();
    AudioSource[] voicePool;
    int nextVoice;
    bool dipping;
    float dipTimeLeft;

    void Awake()
    {
        instance = this;

        soundEnabled = PlayerPrefs.GetInt(SOUND_KEY, 1) != 0;
        musicEnabled = PlayerPrefs.GetInt(MUSIC_KEY, 1) != 0;
        AudioListener.volume = soundEnabled ? 1f : 0f;

        if (sounds != null)
        {
            foreach (SoundClips s in sounds)
            {
                clipArrays[s.type] = s.clips;
                volumes[s.type] = s.volume;
            }
        }

        voicePool = new AudioSource[Mathf.Max(1, voices)];
        for (int i = 0; i < voicePool.Length; i++)
            voicePool[i] = gameObject.AddComponent<AudioSource>();

        if (music != null)
            musicVolume = music.volume;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }

    public bool IsMusicEnabled()
    {
        return musicEnabled;
    }

    public void EnableSound(bool enable)
    {
        soundEnabled = enable;
        PlayerPrefs.SetInt(SOUND_KEY, enable ? 1 : 0);
        PlayerPrefs.Save();
        AudioListener.volume = enable ? 1f : 0f;
    }

    /// <summary>
    /// Flips the music switch and returns the new state. Turning it back on resumes the track only
    /// if StartMusic has already been called this scene.
    /// </summary>
    public bool ToggleMusic()
    {
        musicEnabled = !musicEnabled;
        PlayerPrefs.SetInt(MUSIC_KEY, musicEnabled ? 1 : 0);
        PlayerPrefs.Save();

        if (music != null)
        {
            if (!musicEnabled)
                music.Stop();
            else if (musicStarted)
                music.Play();
        }
        return musicEnabled;
    }

    /// <summary>
    /// Starts the music track from the given position in seconds, so the intro can hand over
    /// without a jump.
    /// </summary>
    public void StartMusic(float time)
    {
        musicStarted = true;
        if (music == null)
            return;

        music.Stop();
        music.time = time;
        music.volume = musicVolume;
        if (musicEnabled)
            music.Play();
    }

    /// <summary>
    /// Ducks the music under a jingle, then brings it back over dipDuration seconds of real time.
    /// </summary>
    public void DipMusic()
    {
        if (music == null)
            return;
        // A second dip while one runs restarts the same ramp.
        dipTimeLeft = dipDuration;
        if (!dipping)
            StartCoroutine(DipMusicCo());
    }

    IEnumerator DipMusicCo()
    {
        dipping = true;
        while (dipTimeLeft > 0f)
        {
            music.volume = musicVolume * Mathf.Lerp(dipVolume, 1f, 1f - dipTimeLeft / dipDuration);
            dipTimeLeft -= Time.unscaledDeltaTime;
            yield return null;
        }
        music.volume = musicVolume;
        dipping = false;
    }

    /// <summary>
    /// Replaces the clips of one sound, for example the current rider's screams.
    /// </summary>
    public void SetClipArray(AudioClip[] clips, SoundType type)
    {
        clipArrays[type] = clips;
    }

    /// <summary>
    /// Plays a random clip of the sound. A spatial sound plays at location, and with attach it
    /// follows location until it ends; other sounds play flat on one of the pooled voices.
    /// </summary>
    public void PlaySoundEffect(SoundType type, bool spatial = false, bool attach = false, Transform location = null)
    {
        AudioClip[] clips;
        if (!soundEnabled || type == SoundType.NONE || !clipArrays.TryGetValue(type, out clips) || clips == null || clips.Length == 0)
            return;

        AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        if (clip == null)
            return;

        float volume;
        if (!volumes.TryGetValue(type, out volume))
            volume = 1f;

        AudioSource source;
        if (spatial && location != null)
        {
            GameObject go = new GameObject("Sound_" + type);
            go.transform.position = location.position;
            if (attach)
                go.transform.parent = location;
            source = go.AddComponent<AudioSource>();
            Destroy(go, clip.length + 0.1f);
        }
        else
        {
            source = voicePool[nextVoice];
            nextVoice = (nextVoice + 1) % voicePool.Length;
            source.Stop();
        }

        source.clip = clip;
        source.volume = volume;
        source.Play();
    }
}
