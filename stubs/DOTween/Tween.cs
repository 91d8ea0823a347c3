// Stand-in for DOTween's core: Tween, Tweener, Sequence, eases, and the manager that a hidden behaviour
// advances every frame (after Update and coroutines), as DOTween is in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum PathType { Linear, CatmullRom, CubicBezier }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ScrambleMode { None, All }
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    public abstract class Tween
    {
        internal float duration, delay, elapsed, delayLeft;
        internal int loops = 1, completedLoops;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, playing = true, started, completed, autoKill = true, ignoreTimeScale;
        internal int createdFrame = Time.frameCount;
        internal Sequence parent;
        internal object target, id;
        internal TweenCallback onComplete, onStart, onUpdate, onStepComplete, onKill, onPlay;
        public float timeScale = 1f;

        protected Tween() { DOTween.Add(this); }

        internal virtual void Startup() { }
        internal abstract void Render(float position, bool backwards);

        internal bool TargetGone => target is UnityEngine.Object o && !o;

        internal float FullDuration => delay + duration * (loops < 0 ? 1 : loops);

        /// <summary>Puts the tween at the given time within one loop, with its ease (and yoyo direction).</summary>
        internal void RenderLoop(float pos, int loopIndex)
        {
            var t = duration <= 0 ? 1f : Mathf.Clamp01(pos / duration);
            bool back = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            if (back) t = 1 - t;
            Render(t, back);
        }

        internal void StartIfNeeded()
        {
            if (started) return;
            started = true;
            Startup();
            Invoke(onStart);
        }

        internal static void Invoke(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Advances a top-level tween by dt seconds.</summary>
        internal void Advance(float dt)
        {
            if (!active || !playing || completed) return;
            if (TargetGone) { DOTween.Remove(this); active = false; return; }
            dt *= timeScale;
            if (delayLeft > 0) { delayLeft -= dt; if (delayLeft > 0) return; dt = -delayLeft; delayLeft = 0; }
            StartIfNeeded();
            elapsed += dt;
            while (active)
            {
                if (duration > 0 && elapsed < duration) { RenderLoop(elapsed, completedLoops); Invoke(onUpdate); return; }
                RenderLoop(duration, completedLoops);
                completedLoops++;
                Invoke(onUpdate);
                Invoke(onStepComplete);
                if (loops >= 0 && completedLoops >= loops) { Finish(); return; }
                elapsed = duration > 0 ? elapsed - duration : 0;
                if (duration <= 0) return;
                OnLoopRestart();
            }
        }

        internal virtual void OnLoopRestart() { }

        internal void Finish()
        {
            completed = true;
            playing = false;
            Invoke(onComplete);
            if (autoKill) Kill(false);
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !completed)
            {
                StartIfNeeded();
                RenderLoop(duration, loops < 0 ? 0 : loops - 1);
                completed = true;
                Invoke(onComplete);
            }
            active = false;
            playing = false;
            DOTween.Remove(this);
            Invoke(onKill);
        }
    }

    /// <summary>A tween of one value: it takes its start value when it starts, then sets the eased value each frame.</summary>
    public class Tweener : Tween
    {
        readonly Action _capture;
        readonly Action<float> _apply;
        internal bool isFrom;

        internal Tweener(float duration, Action capture, Action<float> apply, object target)
        {
            this.duration = duration; _capture = capture; _apply = apply; this.target = target;
        }

        internal override void Startup() => _capture?.Invoke();
        internal override void Render(float t, bool backwards)
        {
            if (TargetGone) return;
            var e = EaseCurve.Evaluate(ease, t);
            _apply?.Invoke(isFrom ? 1 - e : e);
        }
    }

    public sealed class Sequence : Tween
    {
        internal class Entry { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        internal readonly List<Entry> entries = new List<Entry>();

        internal Sequence() { ease = Ease.Linear; }

        internal void Adopt(Tween t, float at)
        {
            if (t == null) return;
            DOTween.Remove(t);
            t.parent = this;
            entries.Add(new Entry { at = at, tween = t });
            Recalc();
        }
        internal void AddCallback(TweenCallback cb, float at) { entries.Add(new Entry { at = at, callback = cb }); Recalc(); }
        internal void Shift(float by) { foreach (var e in entries) e.at += by; Recalc(); }
        internal void Recalc() => duration = entries.Count == 0 ? duration : Math.Max(duration, entries.Max(e => e.at + (e.tween?.FullDuration ?? 0)));
        internal float LastEnd => entries.Count == 0 ? duration : entries.Max(e => e.at + (e.tween?.FullDuration ?? 0));
        internal float lastAppendAt;

        internal override void OnLoopRestart()
        {
            foreach (var e in entries)
            {
                e.fired = false;
                if (e.tween != null) { e.tween.completed = false; e.tween.completedLoops = 0; }
            }
        }

        internal override void Render(float t, bool backwards)
        {
            var time = duration <= 0 ? 0 : EaseCurve.Evaluate(ease, t) * duration;
            foreach (var e in entries.ToList())
            {
                if (!active) return;
                var local = time - e.at;
                if (e.callback != null)
                {
                    if (!e.fired && local >= 0 && !backwards) { e.fired = true; Invoke(e.callback); }
                    continue;
                }
                var c = e.tween;
                if (!c.active) continue;
                if (local < 0) { if (c.started) c.RenderLoop(0, 0); continue; }
                local -= c.delay;
                if (local < 0) continue;
                c.StartIfNeeded();
                var cd = Math.Max(c.duration, 0f);
                int loopsCount = c.loops < 0 ? 1 : c.loops;
                int loopIndex = cd <= 0 ? loopsCount - 1 : Math.Min((int)(local / cd), loopsCount - 1);
                var inLoop = cd <= 0 ? 0 : Math.Min(local - loopIndex * cd, cd);
                c.RenderLoop(inLoop, loopIndex);
                Invoke(c.onUpdate);
                if (local >= cd * loopsCount && !c.completed && !backwards)
                {
                    c.completed = true;
                    Invoke(c.onStepComplete);
                    Invoke(c.onComplete);
                }
            }
        }
    }

    /// <summary>Keeps the live tweens and advances them; a hidden behaviour calls Tick once per frame.</summary>
    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static DOTweenComponent _runner;
        /// <summary>
        /// Nothing here reads this field: new tweens take OutQuad from the initializer in Tween,
        /// whereas DOTween applies defaultEaseType to each new tween.
        /// </summary>
        public static Ease defaultEaseType = Ease.OutQuad;

        static DOTween() { Engine.OnReset += () => { _tweens.Clear(); _runner = null; }; }

        internal static void Add(Tween t)
        {
            _tweens.Add(t);
            if (!_runner)
            {
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<DOTweenComponent>();
            }
        }
        internal static void Remove(Tween t) => _tweens.Remove(t);

        internal static void Tick()
        {
            foreach (var t in _tweens.ToList())
            {
                if (t.createdFrame == Time.frameCount || t.parent != null) continue;
                t.Advance(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(duration, () => from = getter(), e => setter(from + (endValue - from) * e), null);
        }
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(duration, () => from = getter(), e => setter(Vector3.LerpUnclamped(from, endValue, e)), null);
        }
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            Vector2 from = default;
            return new Tweener(duration, () => from = getter(), e => setter(Vector3.LerpUnclamped(from, endValue, e)), null);
        }
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color from = default;
            return new Tweener(duration, () => from = getter(),
                e => setter(new Color(from.r + (endValue.r - from.r) * e, from.g + (endValue.g - from.g) * e, from.b + (endValue.b - from.b) * e, from.a + (endValue.a - from.a) * e)), null);
        }

        static IEnumerable<Tween> WithTarget(object target) => _tweens.Where(t => t.active && (Equals(t.target, target) || Equals(t.id, target))).ToList();
        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = WithTarget(targetOrId).ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
        /// <summary>
        /// Counts only tweens that are playing and not complete, whereas DOTween's IsTweening by
        /// default also counts paused tweens unless asked to check that they are playing.
        /// </summary>
        public static bool IsTweening(object targetOrId) => WithTarget(targetOrId).Any(t => t.playing && !t.completed);
        public static int KillAll(bool complete = false)
        {
            var list = _tweens.ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
        public static int TotalPlayingTweens() => _tweens.Count(t => t.active && t.playing);
    }

    /// <summary>The hidden behaviour that advances DOTween once per frame.</summary>
    public sealed class DOTweenComponent : MonoBehaviour
    {
        /// <summary>
        /// All tweens advance here in LateUpdate, whatever their update type, whereas DOTween
        /// advances normal tweens in Update and uses LateUpdate and FixedUpdate only for tweens set
        /// to those types.
        /// </summary>
        void LateUpdate() => DOTween.Tick();
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(delay, null, null, null) { ease = Ease.Linear, ignoreTimeScale = ignoreTimeScale };
            t.onStepComplete = callback;
            return t;
        }
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            new Tweener(duration, null, e => onVirtualUpdate(from + (to - from) * e), null);
    }

    public delegate void TweenCallback<in T>(T value);

    public static class EaseCurve
    {
        const float Back = 1.70158f;
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Mathf.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return Mathf.Pow(t, 4);
                case Ease.OutQuart: return 1 - Mathf.Pow(1 - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8 * Mathf.Pow(t, 4) : 1 - Mathf.Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return Mathf.Pow(t, 5);
                case Ease.OutQuint: return 1 - Mathf.Pow(1 - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16 * Mathf.Pow(t, 5) : 1 - Mathf.Pow(-2 * t + 2, 5) / 2;
                case Ease.InExpo: return t == 0 ? 0 : Mathf.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t == 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
                case Ease.InCirc: return 1 - Mathf.Sqrt(1 - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1 - Mathf.Pow(t - 1, 2));
                case Ease.InBack: return (Back + 1) * t * t * t - Back * t * t;
                case Ease.OutBack: return 1 + (Back + 1) * Mathf.Pow(t - 1, 3) + Back * Mathf.Pow(t - 1, 2);
                case Ease.InOutBack: return t < 0.5f ? Evaluate(Ease.InBack, 2 * t) / 2 : 0.5f + Evaluate(Ease.OutBack, 2 * t - 1) / 2;
                case Ease.InElastic: return t == 0 || t == 1 ? t : -Mathf.Pow(2, 10 * t - 10) * Mathf.Sin((t * 10 - 10.75f) * 2 * Mathf.PI / 3);
                case Ease.OutElastic: return t == 0 || t == 1 ? t : Mathf.Pow(2, -10 * t) * Mathf.Sin((t * 10 - 0.75f) * 2 * Mathf.PI / 3) + 1;
                case Ease.OutBounce: return Bounce(t);
                case Ease.InBounce: return 1 - Bounce(1 - t);
                case Ease.InOutBounce: return t < 0.5f ? (1 - Bounce(1 - 2 * t)) / 2 : (1 + Bounce(2 * t - 1)) / 2;
                // InOutExpo, InOutCirc, InOutElastic and the four Flash eases have no case here
                // and fall back to linear, unlike DOTween, which gives each its own curve.
                default: return t;
            }
        }
        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5 / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d; return n * t * t + 0.984375f;
        }
    }
}
