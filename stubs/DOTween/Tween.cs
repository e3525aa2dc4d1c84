// Small working replacement for DOTween: tween base, loops, callbacks, and the per-frame driver.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>A timed animation; its time runs over <c>loops</c> cycles of <c>duration</c> (-1 = infinite).</summary>
    public abstract class Tween
    {
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal Action onStepComplete, onComplete;
        internal bool autoKill = true, playing = true, active = true, started, completed;
        internal float elapsed;
        internal Sequence owner;

        internal Tween(Ease ease)
        {
            this.ease = ease;
            Tweens.Add(this);
        }

        /// <summary>Length of all loops; infinite loops count as one inside a sequence.</summary>
        internal float FullDuration(bool nested) => loops < 0 ? (nested ? duration : float.PositiveInfinity) : duration * loops;

        internal abstract void Startup();

        /// <summary>Applies the eased fraction (0..1, may overshoot) of one loop.</summary>
        internal abstract void Apply(float fraction);

        /// <summary>Moves to total time <paramref name="t"/>, firing step/complete callbacks when going forward.</summary>
        internal void Goto(float t, bool fire)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            float full = FullDuration(owner != null);
            t = Mathf.Clamp(t, 0f, full);
            int loop;
            float frac;
            if (duration <= 0f || t >= full)
            {
                loop = Math.Max(loops, 1) - 1;
                frac = 1f;
            }
            else
            {
                loop = (int)(t / duration);
                frac = (t - loop * duration) / duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                frac = 1f - frac;
            }
            int stepsBefore = Steps(elapsed, full), stepsAfter = Steps(t, full);
            elapsed = t;
            Apply(Easing.Evaluate(ease, frac));
            bool done = t >= full;
            if (fire)
            {
                for (int i = stepsBefore; i < stepsAfter; i++)
                {
                    onStepComplete?.Invoke();
                }
                if (done && !completed)
                {
                    completed = true;
                    onComplete?.Invoke();
                }
            }
            completed = done;
        }

        int Steps(float t, float full)
        {
            if (t >= full)
            {
                return Math.Max(loops, 1);
            }
            return duration > 0f ? (int)(t / duration) : 0;
        }

        public bool IsPlaying() => active && playing;

        public void Restart(bool includeDelay = true)
        {
            if (!active)
            {
                return;
            }
            Goto(0f, false);
            playing = true;
        }

        public void Rewind(bool includeDelay = true)
        {
            if (!active)
            {
                return;
            }
            Goto(0f, false);
            playing = false;
        }

        /// <summary>Stops the tween for good; with <paramref name="complete"/> it first jumps to its end.</summary>
        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete && loops >= 0)
            {
                Goto(FullDuration(false), true);
            }
            active = false;
            playing = false;
        }
    }

    /// <summary>Advances every live top-level tween once a frame on the player loop.</summary>
    static class Tweens
    {
        static readonly List<Tween> live = new List<Tween>();

        static Tweens()
        {
            PlayerLoop.FrameUpdate += Update;
            PlayerLoop.Resetting += live.Clear;
        }

        internal static void Add(Tween t) => live.Add(t);

        internal static void Remove(Tween t) => live.Remove(t);

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in live.ToArray())
            {
                if (t.active && t.playing)
                {
                    t.Goto(t.elapsed + dt, true);
                    if (t.completed)
                    {
                        t.playing = false;
                        if (t.autoKill)
                        {
                            t.Kill();
                        }
                    }
                }
            }
            live.RemoveAll(t => !t.active);
        }
    }

    /// <summary>A tween that drives one value through delegates.</summary>
    public sealed class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(float duration, Ease ease, Action startup, Action<float> apply) : base(ease)
        {
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() => startup?.Invoke();

        internal override void Apply(float fraction) => apply(fraction);
    }

    public static class DOTween
    {
        /// <summary>Tweens a float from the getter's value at start to <paramref name="endValue"/>.</summary>
        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(duration, Ease.OutQuad, () => from = getter(), p => setter(from + (endValue - from) * p));
        }

        public static Sequence Sequence() => new Sequence();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween
        {
            t.autoKill = autoKill;
            return t;
        }

        public static T OnStepComplete<T>(this T t, Action action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
