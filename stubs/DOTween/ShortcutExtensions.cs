// Stand-in for DOTween (DG.Tweening): the Transform shortcuts the game calls (DOMove*, DOLocalMove*, DORotate, DOLocalRotate, DOScale, DOKill, DOTogglePause).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        static float Lerp(float a, float b, float t) => a + (b - a) * t;
        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;

        static Tweener Move(Transform t, bool local, Vector3 end, float duration, bool snapping) =>
            DOTween.Make(new Tweener(), t, () => local ? t.localPosition : t.position,
                v => { if (local) t.localPosition = Snap(v, snapping); else t.position = Snap(v, snapping); }, end, duration, Lerp);

        // Tweens one axis (0 = x, 1 = y, 2 = z); the other axes keep their current values.
        static Tweener MoveAxis(Transform t, bool local, int axis, float end, float duration, bool snapping) =>
            DOTween.Make(new Tweener(), t, () => (local ? t.localPosition : t.position)[axis],
                v =>
                {
                    Vector3 p = local ? t.localPosition : t.position;
                    p[axis] = Snap(v, snapping);
                    if (local) t.localPosition = p; else t.position = p;
                }, end, duration, Lerp);

        // Fast turns each axis the short way (at most 180 degrees); FastBeyond360 turns by the full difference.
        static Tweener Rotate(Transform t, bool local, Vector3 end, float duration, RotateMode mode)
        {
            Vector3 start = Vector3.zero, delta = Vector3.zero;
            var tween = new Tweener { target = t, duration = duration };
            tween.startup = () =>
            {
                start = local ? t.localEulerAngles : t.eulerAngles;
                delta = end - start;
                if (mode == RotateMode.Fast)
                    for (int i = 0; i < 3; i++) delta[i] = Mathf.Repeat(delta[i] + 180f, 360f) - 180f;
            };
            tween.apply = p =>
            {
                Vector3 e = p == 1f ? end : p == 0f ? start : start + delta * p;
                if (local) t.localEulerAngles = e; else t.eulerAngles = e;
            };
            DOTween.Add(tween);
            return tween;
        }

        /// <summary>
        /// The shortcuts here return a plain Tweener. DOTween's own shortcuts return TweenerCore
        /// types, such as TweenerCore&lt;Vector3, Vector3, VectorOptions&gt; for DOMove and
        /// DOScale.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) => Move(target, false, endValue, duration, snapping);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, false, 0, endValue, duration, snapping);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, false, 1, endValue, duration, snapping);
        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, false, 2, endValue, duration, snapping);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) => Move(target, true, endValue, duration, snapping);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, true, 0, endValue, duration, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, true, 1, endValue, duration, snapping);
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => MoveAxis(target, true, 2, endValue, duration, snapping);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(target, false, endValue, duration, mode);
        /// <summary>The older form: true takes the shortest route, false turns by the full difference.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, bool useShortest360Route) =>
            Rotate(target, false, endValue, duration, useShortest360Route ? RotateMode.Fast : RotateMode.FastBeyond360);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) => Rotate(target, true, endValue, duration, mode);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, bool useShortest360Route) =>
            Rotate(target, true, endValue, duration, useShortest360Route ? RotateMode.Fast : RotateMode.FastBeyond360);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(new Tweener(), target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);

        public static int DOKill(this Transform target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOTogglePause(this Transform target) => DOTween.TogglePause(target);
    }
}
