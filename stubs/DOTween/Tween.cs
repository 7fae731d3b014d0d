// Stand-in for DOTween's tweens: a Tweener moves a value from where it is when it starts to its end
// value over the frames of the loop, eased, and calls its callbacks; a Sequence plays tweens on a
// timeline. A hidden manager object advances them each frame.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only these seven eases exist in this stub, whereas DOTween's Ease has many more, such as
    /// OutSine, OutCubic and the elastic ones.
    /// </summary>
    public enum Ease { Linear, InSine, InQuad, OutQuad, InOutQuad, InBack, OutBack }

    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal float delay, duration, elapsed;
        internal bool unscaled, started, completed, playing = true;
        internal TweenCallback onStart, onComplete;

        internal float Length { get { return delay + duration; } }

        /// <summary>Sets the tween to time t after its creation (delay included).</summary>
        internal virtual void Goto(float t)
        {
            elapsed = t;
            if (t < delay || completed)
                return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float p = duration <= 0f ? 1f : Mathf.Clamp01((t - delay) / duration);
            Apply(Evaluate(ease, p));
            if (p >= 1f)
            {
                completed = true;
                onComplete?.Invoke();
            }
        }

        internal virtual void Startup() { }

        internal virtual void Apply(float eased) { }

        static float Evaluate(Ease ease, float p)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InSine: return 1f - (float)Math.Cos(p * Math.PI / 2);
                case Ease.InQuad: return p * p;
                case Ease.InOutQuad: return p < 0.5f ? 2f * p * p : -1f + (4f - 2f * p) * p;
                case Ease.InBack: return p * p * ((s + 1f) * p - s);
                case Ease.OutBack: p -= 1f; return p * p * ((s + 1f) * p + s) + 1f;
                default: return p * (2f - p);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal bool alphaOnly;
    }

    /// <summary>
    /// This stub's TweenerCore takes one type parameter, whereas DOTween's takes three: the value
    /// type, the stored type and the plugin options.
    /// </summary>
    public class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            start = getter();
        }

        internal override void Apply(float eased)
        {
            setter(lerp(start, end, eased));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly System.Collections.Generic.List<(Tween tween, float at)> items = new System.Collections.Generic.List<(Tween, float)>();
        float lastAt;

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.Add(this);
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastAt, t);
        }

        /// <summary>
        /// Insert is private in this stub, whereas DOTween's Sequence.Insert is public.
        /// </summary>
        Sequence Insert(float at, Tween t)
        {
            DOTween.Remove(t);
            items.Add((t, at));
            lastAt = at;
            duration = Math.Max(duration, at + t.Length);
            return this;
        }

        internal override void Goto(float t)
        {
            elapsed = t;
            if (t < delay || completed)
                return;
            if (!started)
            {
                started = true;
                onStart?.Invoke();
            }
            float local = Math.Min(t - delay, duration);
            foreach (var item in items.ToArray())
                if (local >= item.at)
                    item.tween.Goto(local - item.at);
            if (local >= duration)
            {
                completed = true;
                onComplete?.Invoke();
            }
        }
    }
}
