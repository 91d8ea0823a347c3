// Stand-in for DOTween's settings, control and shortcut extensions. Like DOTween, the setting and control
// extensions called on a null tween do nothing (they return null, IsActive and IsPlaying answer false).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>Like DOTween, a Sequence cannot be changed once it has started: the change is refused with a warning.</summary>
        static bool Locked(Sequence s)
        {
            if (s == null || !s.started) return s == null;
            Debug.LogWarning("DOTween: a Sequence can't be changed after it has started");
            return true;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType type) where T : Tween { if (t != null) { t.loops = loops == 0 ? 1 : loops; t.loopType = type; } return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) { t.delay = delay; t.delayLeft = delay; t.parent?.Recalc(); } return t; }
        public static T SetAutoKill<T>(this T t, bool autoKill = true) where T : Tween { if (t != null) t.autoKill = autoKill; return t; }
        public static T SetUpdate<T>(this T t, bool ignoreTimeScale) where T : Tween { if (t != null) t.ignoreTimeScale = ignoreTimeScale; return t; }
        /// <summary>
        /// This stub ignores the UpdateType and only stores the time-scale flag; DOTween also moves
        /// the tween to the given update loop.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType type, bool ignoreTimeScale = false) where T : Tween { if (t != null) t.ignoreTimeScale = ignoreTimeScale; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        /// <summary>
        /// Does nothing in this stub, unlike DOTween, where a relative tween treats its end value
        /// as an offset from the start value.
        /// </summary>
        public static T SetRelative<T>(this T t, bool relative = true) where T : Tween => t;
        public static T From<T>(this T t) where T : Tweener { if (t != null) t.isFrom = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { if (!Locked(s) && t != null) { s.lastAppendAt = s.duration; s.Adopt(t, s.duration); } return s; }
        public static Sequence Join(this Sequence s, Tween t) { if (!Locked(s)) s.Adopt(t, s.lastAppendAt); return s; }
        public static Sequence Insert(this Sequence s, float at, Tween t) { if (!Locked(s)) s.Adopt(t, at); return s; }
        public static Sequence Prepend(this Sequence s, Tween t)
        {
            if (Locked(s) || t == null) return s;
            s.duration += t.FullDuration;
            s.Shift(t.FullDuration);
            s.Adopt(t, 0);
            return s;
        }
        public static Sequence AppendInterval(this Sequence s, float interval) { if (!Locked(s)) s.duration += interval; return s; }
        public static Sequence PrependInterval(this Sequence s, float interval) { if (!Locked(s)) { s.Shift(interval); s.duration += interval; } return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback cb) { if (!Locked(s)) s.AddCallback(cb, s.duration); return s; }
        public static Sequence PrependCallback(this Sequence s, TweenCallback cb) { if (!Locked(s)) s.AddCallback(cb, 0); return s; }
        public static Sequence InsertCallback(this Sequence s, float at, TweenCallback cb) { if (!Locked(s)) s.AddCallback(cb, at); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsPlaying(this Tween t) => t != null && t.active && t.playing && !t.completed;
        public static bool IsComplete(this Tween t) => t != null && t.completed;
        /// <summary>
        /// With infinite loops (-1), this stub returns the duration of one loop, while DOTween
        /// returns infinity.
        /// </summary>
        public static float Duration(this Tween t, bool includeLoops = true) => t == null ? 0 : includeLoops && t.loops > 0 ? t.duration * t.loops : t.duration;
        public static float Elapsed(this Tween t, bool includeLoops = true) => t == null ? 0 : t.elapsed + (includeLoops ? t.completedLoops * t.duration : 0);
        public static int CompletedLoops(this Tween t) => t?.completedLoops ?? 0;
        public static void Play(this Tween t) { if (t != null && t.active) { t.playing = true; Tween.Invoke(t.onPlay); } }
        public static void Pause(this Tween t) { if (t != null) t.playing = false; }
        public static void TogglePause(this Tween t) { if (t != null) t.playing = !t.playing; }
        public static void Complete(this Tween t) { if (t != null && t.active && !t.completed) { t.StartIfNeeded(); t.RenderLoop(t.duration, t.loops < 0 ? 0 : t.loops - 1); t.completedLoops = Math.Max(t.loops, 1); t.Finish(); } }
        public static void Restart(this Tween t)
        {
            if (t == null || !t.active) return;
            t.StartIfNeeded();
            t.elapsed = 0; t.completedLoops = 0; t.completed = false; t.playing = true; t.delayLeft = t.delay;
            t.OnLoopRestart();
            t.RenderLoop(0, 0);
        }
        public static void Rewind(this Tween t) { if (t != null && t.active && t.started) { t.elapsed = 0; t.completedLoops = 0; t.completed = false; t.playing = false; t.OnLoopRestart(); t.RenderLoop(0, 0); } }
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active) return;
            t.StartIfNeeded();
            // This stub clamps to the length of one loop and always renders loop 0. DOTween's Goto
            // counts time across all loops, so a later time lands in a later loop.
            t.elapsed = Math.Min(to, t.duration);
            t.RenderLoop(t.elapsed, 0);
            t.playing = andPlay;
        }
        public static void PlayForward(this Tween t) => t.Play();
    }

    public static class ShortcutExtensions
    {
        static Tweener Make(Component target, float duration, Action capture, Action<float> apply)
        {
            return new Tweener(duration, capture, apply, target);
        }

        static Tweener Vec(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end)
        {
            Vector3 from = default, to = default;
            return Make(t, duration, () => { from = get(); to = end(from); }, e => set(Vector3.LerpUnclamped(from, to, e)));
        }

        /// <summary>
        /// The snapping argument is ignored here and in the other moves; DOTween rounds values to
        /// whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.position, v => t.position = v, _ => endValue);
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.position, v => t.position = v, f => new Vector3(endValue, f.y, f.z));
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.position, v => t.position = v, f => new Vector3(f.x, endValue, f.z));
        public static Tweener DOMoveZ(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.position, v => t.position = v, f => new Vector3(f.x, f.y, endValue));
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.localPosition, v => t.localPosition = v, _ => endValue);
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.localPosition, v => t.localPosition = v, f => new Vector3(endValue, f.y, f.z));
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Vec(t, duration, () => t.localPosition, v => t.localPosition = v, f => new Vector3(f.x, endValue, f.z));
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            Vec(t, duration, () => t.localScale, v => t.localScale = v, _ => endValue);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            Vec(t, duration, () => t.localScale, v => t.localScale = v, f => new Vector3(endValue, f.y, f.z));
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) =>
            Vec(t, duration, () => t.localScale, v => t.localScale = v, f => new Vector3(f.x, endValue, f.z));

        static Vector3 AngleTarget(Vector3 from, Vector3 end, RotateMode mode)
        {
            if (mode != RotateMode.Fast) return mode == RotateMode.FastBeyond360 ? end : from + end;
            float Near(float a, float b) { var d = ((b - a) % 360 + 540) % 360 - 180; return a + d; }
            return new Vector3(Near(from.x, end.x), Near(from.y, end.y), Near(from.z, end.z));
        }
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Vec(t, duration, () => t.eulerAngles, v => t.eulerAngles = v, f => AngleTarget(f, endValue, mode));
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Vec(t, duration, () => t.localEulerAngles, v => t.localEulerAngles = v, f => AngleTarget(f, endValue, mode));

        /// <summary>Punch: a decaying swing around the start value, which it ends on.</summary>
        static Tweener Punch(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 punch, int vibrato)
        {
            Vector3 from = default;
            var tw = Make(t, duration, () => from = get(), e => set(from + punch * ((1 - e) * Mathf.Sin(e * Mathf.PI * Math.Max(vibrato, 1)))));
            tw.ease = Ease.Linear;
            return tw;
        }
        /// <summary>
        /// Elasticity is ignored in this stub, which always swings along a fixed decaying sine; in
        /// DOTween, elasticity sets how far the value swings back past its start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Punch(t, duration, () => t.localScale, v => t.localScale = v, punch, vibrato);
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Punch(t, duration, () => t.localPosition, v => t.localPosition = v, punch, vibrato);
        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Punch(t, duration, () => t.localEulerAngles, v => t.localEulerAngles = v, punch, vibrato);

        /// <summary>Shake: random offsets that shrink to nothing, ending on the start value.</summary>
        static Tweener Shake(Transform t, float duration, Func<Vector3> get, Action<Vector3> set, float strength)
        {
            Vector3 from = default;
            var tw = Make(t, duration, () => from = get(), e =>
            {
                var r = UnityEngine.Random.insideUnitCircle * strength * (1 - e);
                set(e >= 1 ? from : from + new Vector3(r.x, r.y, 0));
            });
            tw.ease = Ease.Linear;
            return tw;
        }
        /// <summary>
        /// Vibrato, randomness, fadeOut and snapping are ignored here, and the offset is a new
        /// random point every frame. DOTween makes the given number of shakes and shrinks them only
        /// when fadeOut is true.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            Shake(t, duration, () => t.localPosition, v => t.localPosition = v, strength);
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90, bool fadeOut = true) =>
            Shake(t, duration, () => t.localScale, v => t.localScale = v, strength);

        /// <summary>A path from the current position through the given points, at even speed along its length.</summary>
        static Tweener Path(Transform t, Vector3[] path, float duration, Func<Vector3> get, Action<Vector3> set)
        {
            var pts = new List<Vector3>();
            return Make(t, duration, () => { pts.Clear(); pts.Add(get()); pts.AddRange(path); }, e =>
            {
                float total = 0;
                for (int i = 1; i < pts.Count; i++) total += Vector3.Distance(pts[i - 1], pts[i]);
                float want = total * e;
                for (int i = 1; i < pts.Count; i++)
                {
                    var seg = Vector3.Distance(pts[i - 1], pts[i]);
                    if (want <= seg || i == pts.Count - 1) { set(Vector3.LerpUnclamped(pts[i - 1], pts[i], seg <= 0 ? 1 : Mathf.Min(want / seg, 1))); return; }
                    want -= seg;
                }
            });
        }
        /// <summary>
        /// Path type, mode and resolution are ignored, so this stub always moves along straight
        /// legs, while DOTween curves the path for PathType.CatmullRom.
        /// </summary>
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            Path(t, path, duration, () => t.position, v => t.position = v);
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            Path(t, path, duration, () => t.localPosition, v => t.localPosition = v);

        public static Tweener DOOrthoSize(this Camera c, float endValue, float duration)
        {
            float from = 0;
            return Make(c, duration, () => from = c.orthographicSize, e => c.orthographicSize = from + (endValue - from) * e);
        }
        public static Tweener DOFade(this Material m, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(duration, () => from = m.color.a, e => { var c = m.color; c.a = from + (endValue - from) * e; m.color = c; }, m);
        }
        public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
        {
            float from = 0;
            return new Tweener(duration, () => from = m.GetFloat(property), e => m.SetFloat(property, from + (endValue - from) * e), m);
        }
        public static Tweener DOFade(this AudioSource a, float endValue, float duration)
        {
            float from = 0;
            return Make(a, duration, () => from = a.volume, e => a.volume = from + (endValue - from) * e);
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
    }

    internal static class ColorTween
    {
        internal static Tweener Make(UnityEngine.Object target, float duration, Func<Color> get, Action<Color> set, Func<Color, Color> end)
        {
            Color from = default, to = default;
            return new Tweener(duration, () => { from = get(); to = end(from); }, e =>
                set(new Color(from.r + (to.r - from.r) * e, from.g + (to.g - from.g) * e, from.b + (to.b - from.b) * e, from.a + (to.a - from.a) * e)), target);
        }
        internal static Color Alpha(Color c, float a) { c.a = a; return c; }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer s, float endValue, float duration) =>
            ColorTween.Make(s, duration, () => s.color, c => s.color = c, f => ColorTween.Alpha(f, endValue));
        public static Tweener DOColor(this SpriteRenderer s, Color endValue, float duration) =>
            ColorTween.Make(s, duration, () => s.color, c => s.color = c, _ => endValue);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            ColorTween.Make(g, duration, () => g.color, c => g.color = c, f => ColorTween.Alpha(f, endValue));
        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            ColorTween.Make(g, duration, () => g.color, c => g.color = c, _ => endValue);
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(duration, () => from = g.alpha, e => g.alpha = from + (endValue - from) * e, g);
        }
        public static Tweener DOFillAmount(this Image i, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(duration, () => from = i.fillAmount, e => i.fillAmount = from + (endValue - from) * e, i);
        }
        public static Tweener DOAnchorPos(this RectTransform r, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 from = default;
            return new Tweener(duration, () => from = r.anchoredPosition, e => r.anchoredPosition = Vector2.LerpUnclamped(from, endValue, e), r);
        }
        /// <summary>
        /// The other axis is fixed at its value when the tween is made; DOTween tweens only the
        /// named axis, so changes to the other axis are kept.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform r, float endValue, float duration, bool snapping = false) => r.DOAnchorPos(new Vector2(endValue, r.anchoredPosition.y), duration);
        public static Tweener DOAnchorPosY(this RectTransform r, float endValue, float duration, bool snapping = false) => r.DOAnchorPos(new Vector2(r.anchoredPosition.x, endValue), duration);
    }
}
