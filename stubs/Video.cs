// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip) — plain: no decoding; a player advances its
// time by the game's delta time times its speed after each frame's Update (StandIn.AfterUpdate) and
// raises loopPointReached at the clip's end. Written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    /// <summary>A blank clip: a name and a length in seconds.</summary>
    public class VideoClip : Object
    {
        VideoClip() { }
        public double length { get; private set; }

        /// <summary>For the host: a blank clip of the given length.</summary>
        public static VideoClip StandInCreate(string name, double length)
        {
            if (length < 0) throw new ArgumentException("VideoClip length must not be negative");
            return new VideoClip { name = name, length = length };
        }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public bool playOnAwake = true;   // kept as a value only: nothing plays by itself
        public bool waitForFirstFrame = true;
        public bool skipOnDrop = true;
        public bool isLooping;
        public float playbackSpeed = 1f;

        public event EventHandler loopPointReached;

        bool preparing, playing;
        int playFrame;

        public double time { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying => playing && clip != null;

        /// <summary>Prepared after this frame's Update (seen as prepared from the next frame).</summary>
        public void Prepare()
        {
            if (clip == null || isPrepared) return;
            preparing = true;
            Live.Add(this);
        }

        /// <summary>Time starts to advance from the next frame.</summary>
        public void Play()
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Cannot Play a disabled VideoPlayer"); return; }
            preparing = false;
            isPrepared = true;
            if (playing) return;
            playing = true;
            playFrame = Time.frameCount;
            Live.Add(this);
        }

        public void Stop()
        {
            playing = preparing = isPrepared = false;
            time = 0;
        }

        void Advance()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
            }
            if (!playing || clip == null) { playing = false; Live.Remove(this); return; }
            if (!isActiveAndEnabled || Time.frameCount == playFrame) return;
            time += Time.deltaTime * playbackSpeed;
            double length = clip.length;
            if (time < length - 1e-6) return;
            if (isLooping) time = length > 0 ? time % length : 0;
            else { time = length; playing = false; Live.Remove(this); }
            loopPointReached?.Invoke(this);
        }

        // the players that are preparing or playing
        static readonly HashSet<VideoPlayer> Live = new HashSet<VideoPlayer>(ReferenceEqualityComparer.Instance);

        static VideoPlayer()
        {
            StandIn.AfterUpdate += () =>
            {
                var players = new List<VideoPlayer>(Live);
                players.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
                foreach (VideoPlayer p in players)
                {
                    if (p == null) Live.Remove(p);   // destroyed
                    else p.Advance();
                }
            };
            StandIn.Resetting += () => Live.Clear();
        }
    }
}
