// Stand-in for DOTween (DG.Tweening): tweens, sequences, eases, loops and the shortcut extensions the
// game uses, advanced in simulated time from StandIn.AfterUpdate — written from the game's callers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InOutSine, OutQuad, OutCubic, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }

    /// <summary>A running animation. Time runs after the delay, across all loops.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float delay, duration;
        internal double delayDone, position; // double: many small frame steps add up exactly enough
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease
        internal bool unscaled, started, completed, killed, paused;
        internal TweenCallback onComplete;
        internal Sequence parent;
        internal float seqStart; // start time inside the parent sequence, the tween's delay included

        internal double FullDuration => loops < 0 ? double.PositiveInfinity : (double)duration * loops;

        /// <summary>Reads the start values (first tick after the delay).</summary>
        internal abstract void Startup();
        /// <summary>Shows the state at time <paramref name="local"/> (0..duration) of one loop.</summary>
        internal abstract void Render(double local);

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        /// <summary>Top-level step: delay first, then the timeline.</summary>
        internal void Advance(double dt)
        {
            if (paused) return;
            if (delayDone < delay - Eps)
            {
                delayDone += dt;
                if (delayDone < delay - Eps) return;
                dt = Math.Max(0.0, delayDone - delay);
                delayDone = delay;
            }
            GoTo(position + dt);
        }

        internal const double Eps = 1e-6;

        /// <summary>Moves to time p (after the delay); completes when p reaches the full duration.</summary>
        internal void GoTo(double p)
        {
            if (!started) { started = true; Startup(); }
            double full = FullDuration;
            bool end = p >= full - Eps;
            position = end ? full : Math.Max(0.0, p);
            if (duration <= 0f) Render(0.0);
            else
            {
                int idx = (int)(position / duration);
                double local = position - idx * (double)duration;
                if (end) { idx = loops - 1; local = duration; }
                if (loopType == LoopType.Yoyo && idx % 2 == 1) local = duration - local;
                Render(Math.Min(local, duration));
            }
            if (end && !completed)
            {
                completed = true;
                if (parent == null) killed = true; // auto-kill when done
                onComplete?.Invoke();
            }
        }

        internal void DoKill(bool complete)
        {
            if (killed) return;
            if (complete && loops >= 0) { delayDone = delay; GoTo(FullDuration); }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        internal Action begin;
        internal Action<float> apply;
        internal override void Startup() => begin?.Invoke();
        internal override void Render(double local) => apply(Easing.Evaluate(ease, duration <= 0f ? 1f : (float)(local / duration)));
    }

    public class Sequence : Tween
    {
        internal readonly List<Tween> children = new List<Tween>();
        internal float lastInsert;

        internal Sequence() { }

        internal override void Startup() { }

        internal override void Render(double local)
        {
            bool atEnd = local >= duration - Eps;
            foreach (Tween c in children.ToArray())
            {
                if (c.killed) continue;
                if (c.TargetDestroyed) { c.killed = true; continue; }
                // At the end of the sequence every child is at its own end (no float shortfall).
                double ct = atEnd ? double.PositiveInfinity : local - c.seqStart;
                if (ct < 0.0 && !c.started) continue;
                if (c.completed && ct >= c.FullDuration) continue;
                c.GoTo(ct);
            }
        }

        public Sequence Append(Tween t) => Insert(duration, t);
        /// <summary>At the start time of the previous Append or Join.</summary>
        public Sequence Join(Tween t) => Insert(lastInsert, t);

        /// <summary>Takes the tween over from the manager; its delay shifts it within the sequence.</summary>
        Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.killed || t.parent != null) return this;
            TweenManager.live.Remove(t);
            t.parent = this;
            t.seqStart = atPosition + t.delay;
            lastInsert = atPosition;
            children.Add(t);
            duration = Math.Max(duration, t.seqStart + (t.loops < 0 ? t.duration : (float)t.FullDuration));
            if (t.loops < 0) t.loops = 1; // an endless loop cannot sit inside a sequence
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastInsert = duration;
            duration += interval;
            return this;
        }
    }

    /// <summary>The live top-level tweens, advanced once a frame after Update and coroutines.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> live = new List<Tween>();

        static TweenManager()
        {
            StandIn.AfterUpdate += Step;
            StandIn.Resetting += () => { foreach (Tween t in live) t.killed = true; live.Clear(); };
        }

        internal static T Add<T>(T t) where T : Tween { live.Add(t); return t; }

        static void Step()
        {
            foreach (Tween t in live.ToArray())
            {
                if (t.killed) continue;
                if (t.TargetDestroyed) { t.killed = true; continue; }
                try { t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e)
                {
                    // As DOTween's safe mode: the failing tween is dropped with a warning.
                    t.killed = true;
                    Debug.LogWarning("DOTween: a tween or its callback failed and was killed: " + e.Message);
                }
            }
            live.RemoveAll(t => t.killed);
        }
    }

    /// <summary>Standard easing curves (Robert Penner's equations), on t in 0..1.</summary>
    internal static class Easing
    {
        const float C1 = 1.70158f, C3 = C1 + 1f, PI = MathF.PI;

        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -(MathF.Cos(PI * t) - 1f) / 2f;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.OutCubic: return 1f - MathF.Pow(1f - t, 3f);
                case Ease.InBack: return C3 * t * t * t - C1 * t * t;
                case Ease.OutBack: return 1f + C3 * MathF.Pow(t - 1f, 3f) + C1 * MathF.Pow(t - 1f, 2f);
                default: return t;
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => TweenManager.Add(new Sequence());
    }

    /// <summary>Settings chained on a tween; each returns the tween itself.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null) return t;
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }
    }

    /// <summary>Control calls on a tween (safe on a null tween).</summary>
    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && !t.killed;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed || t.parent != null) return;
            t.DoKill(complete);
            TweenManager.live.Remove(t);
        }

        /// <summary>Jumps to a time (the delay skipped), then plays on or pauses.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || t.killed || t.parent != null) return;
            t.delayDone = t.delay;
            t.paused = !andPlay;
            t.GoTo(to);
            if (t.killed) TweenManager.live.Remove(t);
        }
    }

    /// <summary>The DO... shortcuts on components.</summary>
    public static class ShortcutExtensions
    {
        static Tweener Make<T>(object target, float duration, Func<T> get, Action<T> set, Func<T, T, float, T> lerp, T end)
        {
            T start = default;
            var tw = new Tweener { target = target, duration = duration };
            tw.begin = () => start = get();
            tw.apply = e => set(lerp(start, end, e));
            return TweenManager.Add(tw);
        }

        // Unclamped, so eases that overshoot (Back) overshoot the value too.
        static Color Lerp(Color a, Color b, float t) => new Color(Mathf.LerpUnclamped(a.r, b.r, t), Mathf.LerpUnclamped(a.g, b.g, t),
            Mathf.LerpUnclamped(a.b, b.b, t), Mathf.LerpUnclamped(a.a, b.a, t));

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => Make(target, duration, () => target.position, v => target.position = v, Vector3.LerpUnclamped, endValue);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => Make(target, duration, () => target.localPosition, v => target.localPosition = v, Vector3.LerpUnclamped, endValue);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
            => Make(target, duration, () => target.localPosition.y,
                y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, Mathf.LerpUnclamped, endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => Make(target, duration, () => target.localScale, v => target.localScale = v, Vector3.LerpUnclamped, new Vector3(endValue, endValue, endValue));

        /// <summary>Fast: to the Euler angles by the shortest way on each axis. LocalAxisAdd: adds the angles about the local axes.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                Quaternion start = Quaternion.identity;
                var tw = new Tweener { target = target, duration = duration };
                tw.begin = () => start = target.localRotation;
                tw.apply = e => target.localRotation = start * Quaternion.Euler(endValue.x * e, endValue.y * e, endValue.z * e);
                return TweenManager.Add(tw);
            }
            Vector3 from = Vector3.zero, change = Vector3.zero;
            var t2 = new Tweener { target = target, duration = duration };
            t2.begin = () =>
            {
                from = target.localRotation.eulerAngles;
                change = new Vector3(Shortest(endValue.x - from.x), Shortest(endValue.y - from.y), Shortest(endValue.z - from.z));
            };
            t2.apply = e => target.localRotation = Quaternion.Euler(from.x + change.x * e, from.y + change.y * e, from.z + change.z * e);
            return TweenManager.Add(t2);
        }

        static float Shortest(float d)
        {
            d %= 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => Make(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, Vector2.LerpUnclamped, endValue);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Make(target, duration, () => target.alpha, a => target.alpha = a, Mathf.LerpUnclamped, endValue);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Make(target, duration, () => target.color, c => target.color = c, Lerp, endValue);

        /// <summary>Kills the live tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in TweenManager.live.ToArray())
                if (!t.killed && ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }
    }
}
