// Stand-in for Unity's engine (not Unity's code): audio sources that record what was played, clips, listener and mixer.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>Length in seconds.</summary>
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays nothing; isPlaying is true from Play/PlayDelayed until Stop.</summary>
    public class AudioSource : Behaviour
    {
        private float sourceVolume = 1f;

        public AudioClip clip { get; set; }

        public float volume
        {
            get => sourceVolume;
            set => sourceVolume = Mathf.Clamp01(value);
        }

        public float pitch { get; set; } = 1f;

        public bool isPlaying { get; private set; }

        /// <summary>(SI) The delay given to the last PlayDelayed call.</summary>
        public float PlayDelay { get; private set; }

        /// <summary>(SI) How many one-shots were played.</summary>
        public int OneShotCount { get; private set; }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            PlayDelay = delay;
            isPlaying = clip != null;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (isActiveAndEnabled)
            {
                OneShotCount++;
            }
        }

        public void Stop() => isPlaying = false;
    }

    public class AudioListener : Behaviour
    {
        static AudioListener()
        {
            PlayerLoop.Resetting += () => volume = 1f;
        }

        /// <summary>Global volume, 0..1.</summary>
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps exposed parameter values by name.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
