// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine): play state and position kept, no sound.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int sampleCount, rate;

        public float length { get { return rate > 0 ? (float)sampleCount / rate : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, sampleCount = lengthSamples, rate = frequency };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        static float masterVolume = 1f;

        public static float volume { get { return masterVolume; } set { masterVolume = Mathf.Clamp01(value); } }

        internal static void ResetState() { masterVolume = 1f; }
    }

    public sealed class AudioSource : Behaviour
    {
        float vol = 1f;
        float heldTime;
        float startedAt;
        bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }

        public bool isPlaying { get { Advance(); return playing; } }

        // Playback position in seconds: it runs on unscaled time at the pitch while playing.
        public float time
        {
            get { Advance(); return playing ? heldTime + (Time.unscaledTime - startedAt) * Mathf.Abs(pitch) : heldTime; }
            set { heldTime = Mathf.Max(0f, value); startedAt = Time.unscaledTime; }
        }

        // Plays from the set time, or from the start when already playing; a disabled source or no clip plays nothing.
        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            if (playing) heldTime = 0f;
            startedAt = Time.unscaledTime;
            playing = true;
        }

        public void Stop() { playing = false; heldTime = 0f; }

        // Ends or wraps playback at the end of the clip.
        void Advance()
        {
            if (!playing || clip == null || clip.length <= 0f) return;
            float t = heldTime + (Time.unscaledTime - startedAt) * Mathf.Abs(pitch);
            if (t < clip.length) return;
            if (loop) { heldTime = t % clip.length; startedAt = Time.unscaledTime; }
            else { playing = false; heldTime = 0f; }
        }
    }
}
