// Stand-in for DOTween (DG.Tweening): DOTween.To/Kill, and the hidden runner that advances every tween on the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenRunner runner;

        // A reset of the engine ends the run the tweens belong to.
        static DOTween() { EngineLoop.ResetDone += () => { tweens.Clear(); runner = null; }; }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Make(new TweenerCore<float, float, FloatOptions>(), null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Make(new TweenerCore<Vector2, Vector2, VectorOptions>(), null, getter, setter, endValue, duration,
                (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t));

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Make(new TweenerCore<Color, Color, ColorOptions>(), null, getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t));

        /// <summary>A tween of a bare value: the setter receives fromValue..endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float fromValue, float endValue, float duration) =>
            Make(new Tweener(), null, () => fromValue, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        internal static T Make<T, TValue>(T tween, object target, DOGetter<TValue> getter, DOSetter<TValue> setter, TValue endValue, float duration,
            Func<TValue, TValue, float, TValue> lerp) where T : Tween
        {
            TValue start = default;
            tween.target = target;
            tween.duration = duration;
            tween.startup = () => start = getter();
            tween.apply = t => setter(t == 1f ? endValue : t == 0f ? start : lerp(start, endValue, t));
            Add(tween);
            return tween;
        }

        internal static void Add(Tween tween)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            tweens.Add(tween);
        }

        /// <summary>Kills every tween whose target is the given object.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            // Matches only a tween's target, by reference; DOTween also kills tweens whose id, set
            // with SetId, equals the argument.
            foreach (Tween t in Alive())
                if (t.target != null && ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        internal static int TogglePause(object target)
        {
            int n = 0;
            foreach (Tween t in Alive())
                if (t.target != null && ReferenceEquals(t.target, target)) { t.playing = !t.playing; n++; }
            return n;
        }

        static List<Tween> Alive()
        {
            tweens.RemoveAll(t => t.killed);
            return new List<Tween>(tweens);
        }

        internal static void Update()
        {
            foreach (Tween t in Alive())
            {
                if (t.killed) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
                try { t.Advance(Time.deltaTime); }
                catch (Exception e)
                {
                    t.killed = true;
                    Debug.LogWarning("DOTween: a tween was killed by an error in its getter, setter or callback: " + e);
                }
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    /// <summary>The hidden object whose Update advances the tweens each frame.</summary>
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() => DOTween.Update();
    }
}
