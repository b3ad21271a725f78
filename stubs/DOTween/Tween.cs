// Stand-in for DOTween's tween classes (DG.Tweening, DG.Tweening.Core): a tween waits its delay, captures its start
// value when it starts (a From() tween jumps to its from-value at once and goes back to the value it had), moves the
// value along its ease each update, calls OnStart when it starts and OnComplete when it ends, then is killed.
// A target that has been destroyed kills its tweens silently; an error in a tween or a callback is logged and kills
// that tween (DOTween's safe mode).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        InBack,
        OutBack,
        OutElastic
    }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool isIndependentUpdate;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool isSequenced;
        internal bool started;
        internal bool completed;
        internal float elapsed;

        // Moves the tween to `time` after its delay (negative: still waiting). Returns false once it has completed.
        internal bool Goto(float time)
        {
            if (time < 0f) return true;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float position = duration > 0f ? Math.Min(time / duration, 1f) : 1f;
            Apply(position);
            if (position < 1f) return true;
            if (!completed)
            {
                completed = true;
                onComplete?.Invoke();
            }
            return false;
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        internal abstract void Startup();

        internal abstract void Apply(float position);

        internal static float Evaluate(Ease ease, float t)
        {
            const float overshoot = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    const double period = 0.3;
                    double phase = period / (2 * Math.PI) * Math.Asin(1 / overshoot);
                    return (float)(overshoot * Math.Pow(2, -10 * t) * Math.Sin((t - phase) * 2 * Math.PI / period) + 1);
                default: return -t * (t - 2f);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom();
    }

    // A timeline of tweens placed at positions; a nested tween's delay moves its place.
    public sealed class Sequence : Tween
    {
        private readonly List<(float position, Tween tween)> items = new List<(float, Tween)>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Insert(float position, Tween tween)
        {
            DOTween.Manager.Remove(tween);
            tween.isSequenced = true;
            position += tween.delay;
            items.Add((position, tween));
            duration = Math.Max(duration, position + tween.duration);
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float position)
        {
            float time = position * duration;
            foreach (var item in items)
            {
                if (!item.tween.completed && !item.tween.TargetDestroyed)
                {
                    item.tween.Goto(time - item.position);
                }
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // The tweener of one value of type T1 (T2 is the same type here; the plug-in options are not used by the stand-in).
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener
    {
        private readonly DOGetter<T1> getter;
        private readonly DOSetter<T1> setter;
        private readonly Func<T1, T1, float, T1> lerp;
        private T1 startValue;
        private T1 endValue;
        private bool isFrom;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T1 endValue, float duration, Func<T1, T1, float, T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void SetFrom()
        {
            isFrom = true;
            startValue = endValue;
            endValue = getter();
            setter(startValue);
        }

        internal override void Startup()
        {
            if (!isFrom) startValue = getter();
        }

        internal override void Apply(float position)
        {
            setter(lerp(startValue, endValue, Evaluate(ease, position)));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }
}
