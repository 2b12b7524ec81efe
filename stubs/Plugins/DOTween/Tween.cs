// Stand-in for DOTween's core (DG.Tweening): Tween, Tweener, Sequence, DOTween.To/Sequence, eases, loops and the engine-loop runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// This stub's list stops at the Bounce family, while DOTween's Ease also has Flash, InFlash,
    /// OutFlash and InOutFlash.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    /// <summary>A tween's timeline: delay, then `loops` runs of `duration` (loops -1 = forever).</summary>
    public abstract class Tween
    {
        internal float delay, duration, position;
        internal int loops = 1, lastLoop = -1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, active = true, started, completed, hasTarget;
        internal UnityEngine.Object target;
        internal Sequence parent;
        internal TweenCallback onUpdate, onComplete;
        internal TweenCallback<int> onWaypointChange;

        /// <summary>False once killed or once its target object is destroyed.</summary>
        internal bool Alive { get { return active && !(hasTarget && target == null); } }
        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }

        protected Tween(float duration) { this.duration = duration; TweenRunner.Add(this); }

        /// <summary>Called once when the delay is over; tweeners read their start values here.</summary>
        protected virtual void Startup() { }
        /// <summary>Puts the tween at `time` seconds into loop `loop` (0-based).</summary>
        protected abstract void Apply(float time, int loop);

        internal void Goto(float t)
        {
            position = t;
            if (!active || completed || t < delay) return;
            if (!started) { started = true; Startup(); }
            float inner = t - delay;
            bool done = loops >= 0 && inner >= duration * loops;
            int loop = done ? Math.Max(loops - 1, 0) : duration > 0 ? (int)(inner / duration) : 0;
            Apply(done ? duration : inner - loop * duration, loop);
            if (!active) return;
            if (onUpdate != null) onUpdate();
            if (!done) return;
            completed = true;
            if (onComplete != null) onComplete();
            if (parent == null) active = false;
        }

        internal void Reset() { position = 0; started = completed = false; lastLoop = -1; }

        /// <summary>The eased 0..1 progress at `time` into a loop, Yoyo loops running backwards.</summary>
        internal float Progress(float time, int loop)
        {
            float p = duration > 0 ? time / duration : 1f;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) p = 1f - p;
            return Eases.Evaluate(ease, p);
        }
    }

    /// <summary>A tween of one value: Startup reads the start, the setter gets (eased progress, completed Incremental loops).</summary>
    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float, int> setter;

        internal Tweener(float duration, UnityEngine.Object target, Action startup, Action<float, int> setter) : base(duration)
        {
            this.target = target; hasTarget = target != null; this.startup = startup; this.setter = setter;
        }

        protected override void Startup() { if (startup != null) startup(); }
        protected override void Apply(float time, int loop) { setter(Progress(time, loop), loopType == LoopType.Incremental ? loop : 0); }
    }

    /// <summary>Tweens and callbacks laid end to end; the sequence drives them on its own timeline.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> tweens = new List<KeyValuePair<float, Tween>>();
        readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
        float previous = -1f;

        internal Sequence() : base(0) { ease = Ease.Linear; }

        /// <summary>
        /// Only Append and AppendCallback exist here, whereas DOTween's Sequence also offers Join,
        /// Insert, Prepend and AppendInterval.
        /// </summary>
        public Sequence Append(Tween t)
        {
            t.parent = this;
            t.Reset();
            tweens.Add(new KeyValuePair<float, Tween>(duration, t));
            duration += t.FullDuration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback));
            return this;
        }

        protected override void Apply(float time, int loop)
        {
            if (loop != lastLoop)
            {
                lastLoop = loop; previous = -1f;
                foreach (var t in tweens) t.Value.Reset();
            }
            foreach (var t in tweens)
                if (time >= t.Key && t.Value.Alive) t.Value.Goto(time - t.Key);
            foreach (var c in callbacks)
                if (c.Key > previous && c.Key <= time) c.Value();
            previous = time;
        }
    }

    /// <summary>
    /// DOTween's To returns a TweenerCore that derives from Tweener, while this stub returns a
    /// plain Tweener.
    /// </summary>
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(duration, null, () => from = getter(), (k, n) => setter(from + (endValue - from) * (k + n)));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int from = 0;
            return new Tweener(duration, null, () => from = getter(), (k, n) => setter((int)Math.Round(from + (endValue - from) * (k + n))));
        }

        public static Sequence Sequence() { return new Sequence(); }
    }

    /// <summary>Settings and callbacks, chained on any tween.</summary>
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// SetEase here takes no overshoot or amplitude and period, so Back and Elastic always use
        /// fixed constants, while DOTween has SetEase overloads that accept them.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>
        /// There is no one-argument SetLoops here, unlike DOTween, whose SetLoops(loops) keeps
        /// LoopType.Restart.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween { t.onWaypointChange = action; return t; }
    }

    /// <summary>
    /// Kill is the only control in this stub, whereas DOTween's TweenExtensions also has Play,
    /// Pause, Complete, Restart and Rewind.
    /// </summary>
    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to the end, firing OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete && t.loops >= 0) t.Goto(t.FullDuration);
            t.active = false;
        }
    }

    /// <summary>Penner's easing equations: each family's "in" curve, mirrored for out and in-out.</summary>
    static class Eases
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            if (ease == Ease.Linear) return t;
            int family = ((int)ease - 2) / 3, mode = ((int)ease - 2) % 3;
            if (mode == 0) return In(family, t);
            if (mode == 1) return 1f - In(family, 1f - t);
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case 1: case 2: case 3: case 4: return Mathf.Pow(t, family + 1);
                case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case 6: return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
                case 7: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
                case 8: return t * t * (2.70158f * t - 1.70158f);
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }

    /// <summary>Hidden component on a DontDestroyOnLoad object: advances every live top-level tween each frame.</summary>
    class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        static readonly List<Tween> live = new List<Tween>();

        internal static void Add(Tween t)
        {
            if (instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TweenRunner>();
                live.Clear(); // tweens of an engine that was reset (its runner destroyed) are dropped
            }
            live.Add(t);
        }

        void Update()
        {
            foreach (var t in live.ToArray())
            {
                if (t.parent != null) continue;
                if (!t.Alive) { t.active = false; continue; }
                try { t.Goto(t.position + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)); }
                catch (Exception e) { Debug.LogException(e); t.active = false; } // a failing tween is dropped, the others go on
            }
            live.RemoveAll(t => !t.active || t.parent != null);
        }
    }
}
