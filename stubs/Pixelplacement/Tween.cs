// Stand-in for the Pixelplacement tween library (Tween, TweenSystem.TweenBase), run by the engine's tween phase.
using System;
using System.Collections.Generic;
using Pixelplacement.TweenSystem;
using UnityEngine;

namespace Pixelplacement.TweenSystem
{
    /// <summary>
    /// A running tween. Each tween phase it advances by the frame's time (the frame it was made in
    /// included). After its delay it calls the start callback, then eases from its start value to
    /// its end value over its duration, sets the end value exactly and calls the complete callback
    /// once. It stops when its target is destroyed.
    /// </summary>
    public abstract class TweenBase
    {
        internal static readonly List<TweenBase> Running = new List<TweenBase>();

        private const float Epsilon = 1e-4f;

        private float elapsed;
        private bool started;
        private bool forward = true;

        internal float Duration;
        internal float Delay;
        internal AnimationCurve Curve;
        internal Tween.LoopType Loop;
        internal Action StartCallback;
        internal Action CompleteCallback;
        internal bool ObeyTimescale;

        /// <summary>Instance id of the tweened object (-1 for value tweens).</summary>
        public int targetInstanceID { get; internal set; } = -1;

        /// <summary>The tweened object, if any: the tween stops when it is destroyed.</summary>
        internal virtual UnityEngine.Object Target => null;

        /// <summary>Stops the tween where it is; no more callbacks.</summary>
        public void Stop()
        {
            Running.Remove(this);
        }

        /// <summary>Captures the start value when the tween starts.</summary>
        internal virtual void Begin()
        {
        }

        /// <summary>Applies the tween at an eased progress (0 = start value, 1 = end value).</summary>
        internal abstract void Apply(float eased);

        /// <summary>Sets the start (false) or the end (true) value exactly.</summary>
        internal abstract void SetEnd(bool end);

        /// <summary>Advances by one frame; false when the tween is over.</summary>
        internal bool Tick()
        {
            if (Target is { } target && target == null)
            {
                return false;
            }

            elapsed += ObeyTimescale ? Time.deltaTime : Time.unscaledDeltaTime;

            // A small tolerance keeps a sum of frame times (0.02 s each) from missing a round time.
            if (elapsed + Epsilon < Delay)
            {
                return true;
            }

            if (!started)
            {
                started = true;
                Begin();
                StartCallback?.Invoke();
            }

            var progress = Duration > 0f && elapsed - Delay + Epsilon < Duration ? Mathf.Clamp01((elapsed - Delay) / Duration) : 1f;

            if (progress < 1f)
            {
                var t = forward ? progress : 1f - progress;
                Apply(Tween.Evaluate(Curve, t));
                return true;
            }

            SetEnd(forward);

            if (Loop != Tween.LoopType.None)
            {
                elapsed = Delay;
                forward = Loop == Tween.LoopType.Loop || !forward;
                return true;
            }

            CompleteCallback?.Invoke();
            return false;
        }
    }

    internal sealed class ValueTween<T> : TweenBase
    {
        private readonly T from;
        private readonly T to;
        private readonly Action<T> update;
        private readonly Func<T, T, float, T> lerp;

        public ValueTween(T from, T to, Action<T> update, Func<T, T, float, T> lerp)
        {
            this.from = from;
            this.to = to;
            this.update = update;
            this.lerp = lerp;
        }

        internal override void Apply(float eased) => update(lerp(from, to, eased));

        internal override void SetEnd(bool end) => update(end ? to : from);
    }

    /// <summary>Tweens a property of an object from its value at the start.</summary>
    internal sealed class PropertyTween<TTarget, T> : TweenBase where TTarget : UnityEngine.Object
    {
        private readonly TTarget target;
        private readonly T to;
        private readonly Func<TTarget, T> get;
        private readonly Action<TTarget, T> set;
        private readonly Func<T, T, float, T> lerp;
        private T from;

        public PropertyTween(TTarget target, T to, Func<TTarget, T> get, Action<TTarget, T> set, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.to = to;
            this.get = get;
            this.set = set;
            this.lerp = lerp;
            targetInstanceID = target.GetInstanceID();
        }

        internal override UnityEngine.Object Target => target;

        internal override void Begin() => from = get(target);

        internal override void Apply(float eased) => set(target, lerp(from, to, eased));

        internal override void SetEnd(bool end) => set(target, end ? to : from);
    }

    /// <summary>Shakes a transform's local position around a point, fading out, and ends on the point.</summary>
    internal sealed class ShakeTween : TweenBase
    {
        private readonly Transform target;
        private readonly Vector3 origin;
        private readonly Vector3 intensity;

        public ShakeTween(Transform target, Vector3 origin, Vector3 intensity)
        {
            this.target = target;
            this.origin = origin;
            this.intensity = intensity;
            targetInstanceID = target.GetInstanceID();
        }

        internal override UnityEngine.Object Target => target;

        internal override void Apply(float eased)
        {
            var amount = intensity * (1f - eased);
            target.localPosition = origin + new Vector3(
                UnityEngine.Random.Range(-amount.x, amount.x),
                UnityEngine.Random.Range(-amount.y, amount.y),
                UnityEngine.Random.Range(-amount.z, amount.z));
        }

        internal override void SetEnd(bool end) => target.localPosition = origin;
    }
}

namespace Pixelplacement
{
    /// <summary>Starts tweens; they run in the engine's tween phase each frame.</summary>
    public static class Tween
    {
        public enum LoopType
        {
            None,
            Loop,
            PingPong
        }

        private static readonly Dictionary<AnimationCurve, Func<float, float>> Eases = new Dictionary<AnimationCurve, Func<float, float>>();

        /// <summary>Slow at both ends.</summary>
        public static AnimationCurve EaseInOut { get; } = Ease(t => t * t * (3f - 2f * t));

        /// <summary>Overshoots the end a little, then settles on it.</summary>
        public static AnimationCurve EaseOutBack { get; } = Ease(t =>
        {
            const float c1 = 1.70158f;
            var u = t - 1f;
            return 1f + (c1 + 1f) * u * u * u + c1 * u * u;
        });

        private static AnimationCurve Ease(Func<float, float> ease)
        {
            var curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            Eases[curve] = ease;
            return curve;
        }

        internal static float Evaluate(AnimationCurve curve, float t)
        {
            if (curve == null)
            {
                return t;
            }

            return Eases.TryGetValue(curve, out var ease) ? ease(t) : curve.Evaluate(t);
        }

        public static TweenBase Value(float startValue, float endValue, Action<float> valueUpdatedCallback, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action startCallback = null, Action completeCallback = null, bool obeyTimescale = true)
        {
            return Run(new ValueTween<float>(startValue, endValue, valueUpdatedCallback, (a, b, t) => a + (b - a) * t),
                duration, delay, easeCurve, loop, startCallback, completeCallback, obeyTimescale);
        }

        public static TweenBase AnchoredPosition(RectTransform target, Vector2 endValue, float duration, float delay,
            AnimationCurve easeCurve = null, LoopType loop = LoopType.None, Action startCallback = null, Action completeCallback = null, bool obeyTimescale = true)
        {
            return Run(new PropertyTween<RectTransform, Vector2>(target, endValue, r => r.anchoredPosition, (r, v) => r.anchoredPosition = v, Vector2.LerpUnclamped),
                duration, delay, easeCurve, loop, startCallback, completeCallback, obeyTimescale);
        }

        public static TweenBase Shake(Transform target, Vector3 initialPosition, Vector3 intensity, float duration, float delay,
            LoopType loop = LoopType.None, Action startCallback = null, Action completeCallback = null, bool obeyTimescale = true)
        {
            return Run(new ShakeTween(target, initialPosition, intensity),
                duration, delay, null, loop, startCallback, completeCallback, obeyTimescale);
        }

        /// <summary>Stops every running tween of the object with this instance id.</summary>
        public static void Stop(int targetInstanceID)
        {
            TweenBase.Running.RemoveAll(t => t.targetInstanceID == targetInstanceID);
        }

        /// <summary>Starts the tween; a running tween of the same kind on the same object is stopped first.</summary>
        private static TweenBase Run(TweenBase tween, float duration, float delay, AnimationCurve easeCurve, LoopType loop,
            Action startCallback, Action completeCallback, bool obeyTimescale)
        {
            if (tween.targetInstanceID != -1)
            {
                TweenBase.Running.RemoveAll(t => t.targetInstanceID == tween.targetInstanceID && t.GetType() == tween.GetType());
            }

            tween.Duration = duration;
            tween.Delay = delay;
            tween.Curve = easeCurve;
            tween.Loop = loop;
            tween.StartCallback = startCallback;
            tween.CompleteCallback = completeCallback;
            tween.ObeyTimescale = obeyTimescale;
            TweenBase.Running.Add(tween);
            return tween;
        }

        /// <summary>Advances every running tween by one frame (the engine's tween phase).</summary>
        internal static void RunFrame()
        {
            foreach (var tween in TweenBase.Running.ToArray())
            {
                if (!TweenBase.Running.Contains(tween))
                {
                    continue;
                }

                bool running;

                try
                {
                    running = tween.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    running = false;
                }

                if (!running)
                {
                    TweenBase.Running.Remove(tween);
                }
            }
        }
    }
}
