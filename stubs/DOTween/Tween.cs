// Stand-in for DOTween (DG.Tweening): the tween types, their settings and the eases the game names.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InExpo, InElastic, OutElastic }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }

    /// <summary>A running tween: waits its delay, reads its start value, then eases to its end value once per loop.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, delayElapsed, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float amplitude, period;
        internal TweenCallback onComplete, onUpdate;
        internal bool started, playing = true, killed;
        internal Action startup;
        internal Action<float> apply; // 0 = start value, 1 = end value (exact at both)

        internal void Advance(float dt)
        {
            if (killed || !playing) return;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            if (!started) { started = true; startup(); }
            position += dt;
            while (position >= duration)
            {
                if (loops != -1 && completedLoops + 1 >= loops) { Finish(); return; }
                if (duration <= 0) { Finish(); return; } // endless zero-length loop: settle at once
                position -= duration;
                completedLoops++;
            }
            bool backwards = loopType == LoopType.Yoyo && completedLoops % 2 == 1;
            float p = position / duration;
            apply(Evaluate(backwards ? 1 - p : p));
            onUpdate?.Invoke();
        }

        // Lands exactly on the value the last loop ends at, then calls back and leaves the loop.
        internal void Finish()
        {
            if (!started) { started = true; startup(); }
            int last = loops == -1 ? completedLoops : loops - 1;
            apply(loopType == LoopType.Yoyo && last % 2 == 1 ? 0f : 1f);
            killed = true;
            onUpdate?.Invoke();
            onComplete?.Invoke();
        }

        float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.InElastic: return Elastic(t, true);
                case Ease.OutElastic: return Elastic(t, false);
                default: return t * (2 - t); // OutQuad, DOTween's default ease (also for Unset)
            }
        }

        // Elastic ease with the period in seconds (0 = 0.3 of the duration) and an amplitude of at least 1.
        float Elastic(float t, bool easeIn)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            double d = duration, p = period > 0 ? period : d * 0.3, a = amplitude, s;
            if (a < 1) { a = 1; s = p / 4; } else s = p / (2 * Math.PI) * Math.Asin(1 / a);
            if (easeIn)
            {
                double u = t - 1;
                return (float)(-(a * Math.Pow(2, 10 * u) * Math.Sin((u * d - s) * (2 * Math.PI) / p)));
            }
            return (float)(a * Math.Pow(2, -10 * t) * Math.Sin((t * d - s) * (2 * Math.PI) / p) + 1);
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            t.SetEase(ease);
            t.amplitude = amplitude;
            t.period = period;
            return t;
        }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.SetLoops(loops); t.loopType = loopType; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween (a null tween is ignored); with complete, it first lands on its end and calls back.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete) t.Finish();
            t.killed = true;
        }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.playing = true; return t; }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct { }
}

namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions { }
    public struct FloatOptions { }
    public struct VectorOptions { }
}
