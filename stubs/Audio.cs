// Stand-in for UnityEngine's AudioSource, AudioClip, AudioLowPassFilter and AudioMixerGroup (plain: no
// real audio; a source "plays" for the clip's length over its pitch in unscaled time, a loop until
// stopped) — written from the game's callers.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// <summary>A silent clip: only a name and a length.</summary>
    public class AudioClip : Object
    {
        AudioClip() { }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;   // kept as a value only: nothing plays by itself
        public bool mute;
        public float spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;
        public int priority = 128;
        public float panStereo;
        public float reverbZoneMix = 1f;
        public float dopplerLevel = 1f;
        public float spread;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;

        // what is playing: the main clip (started by Play) and the one-shots (the latest end time)
        AudioClip playingClip;
        double playStart, playDuration, oneShotsEnd;

        static double Now => Time.unscaledTime;
        static double Duration(AudioClip c, float pitch) => c.length / Math.Abs((double)pitch);

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) { Stop(); return false; }
                bool main = playingClip != null && playingClip == clip && (loop || Now < playStart + playDuration - 1e-5);
                return main || Now < oneShotsEnd - 1e-5;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) { playingClip = null; return; }
            playingClip = clip;
            playStart = Now;
            playDuration = Duration(clip, pitch);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShotsEnd = Math.Max(oneShotsEnd, Now + Duration(clip, pitch));
        }

        /// <summary>Stops the clip and every one-shot.</summary>
        public void Stop()
        {
            playingClip = null;
            oneShotsEnd = 0;
        }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
