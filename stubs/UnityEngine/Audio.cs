// Stand-in for the Unity engine (not Unity's code): audio without sound. Sources keep their state for
// the host to show, and each sound started is reported.
using System.Globalization;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>A clip of silence.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        private bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>Not in Unity: lets a host show a paused source.</summary>
        public bool isPaused { get; private set; }
        public bool isPlaying => playing && !isPaused;

        public float volume
        {
            get => volumeValue;
            set => volumeValue = Mathf.Clamp01(value);
        }

        public void Play()
        {
            playing = true;
            isPaused = false;
            Engine.Report("sound " + (clip != null ? clip.name : "none") + (loop ? " (loop)" : string.Empty) + " on " + name);
        }

        public void Stop()
        {
            playing = false;
            isPaused = false;
        }

        public void Pause() => isPaused = playing;

        public void UnPause() => isPaused = false;

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Engine.Report("sound " + clip.name + " at " + (volumeScale * volume).ToString("0.00", CultureInfo.InvariantCulture) + " on " + name);
    }
}
