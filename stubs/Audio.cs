// Stand-in for UnityEngine's AudioSource, AudioClip, AudioLowPassFilter and AudioMixerGroup (plain: no
// real audio; a source "plays" for the clip's length over its pitch in unscaled time, a loop until
// stopped) — written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic }

    /// <summary>A silent clip: only a name and a length.</summary>
    public class AudioClip : Object
    {
        AudioClip() { }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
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

        // what is playing: the main clip (started by Play) and the one-shots with their end times
        AudioClip playingClip;
        double playStart, playDuration;
        List<(AudioClip clip, double end)> oneShots = new List<(AudioClip, double)>();

        static double Now => Time.unscaledTime;
        static double Duration(AudioClip c, float pitch) => c.length / Math.Abs((double)pitch);

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) { Stop(); return false; }
                return MainPlaying || oneShots.Any(s => Now < s.end - 1e-5);
            }
        }
        bool MainPlaying => playingClip != null && playingClip == clip && (loop || Now < playStart + playDuration - 1e-5);

        /// <summary>For the host: the clip started by Play and each one-shot, while they play.</summary>
        public IEnumerable<(AudioClip clip, bool oneShot)> StandInPlaying
            => (isPlaying && MainPlaying ? new[] { (playingClip, false) } : new (AudioClip, bool)[0])
                .Concat(oneShots.Where(s => Now < s.end - 1e-5).Select(s => (s.clip, true)));

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) { playingClip = null; return; }
            playingClip = clip;
            playStart = Now;
            playDuration = Duration(clip, pitch);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShots.RemoveAll(s => Now >= s.end - 1e-5);
            oneShots.Add((clip, Now + Duration(clip, pitch)));
        }

        /// <summary>Stops the clip and every one-shot.</summary>
        public void Stop()
        {
            playingClip = null;
            oneShots.Clear();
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
