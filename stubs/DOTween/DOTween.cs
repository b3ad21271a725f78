// Stand-in for DOTween's entry point and tween manager (DG.Tweening, DG.Tweening.Core). As in DOTween, the first tween
// creates a hidden "[DOTween]" object kept with DontDestroyOnLoad; its behaviour's Update advances every playing tween
// by Time.deltaTime (Time.unscaledDeltaTime after SetUpdate(true)). Destroying that object drops all tweens.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;

        internal static readonly TweenManager Manager = new TweenManager();

        public static Sequence Sequence()
        {
            return Manager.Add(new Sequence());
        }

        public static TweenerCore<Vector2, Vector2, NoOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Manager.Add(new TweenerCore<Vector2, Vector2, NoOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }
    }
}

namespace DG.Tweening.Core
{
    internal class TweenManager
    {
        private readonly List<Tween> tweens = new List<Tween>();
        private DOTweenComponent component;

        internal T Add<T>(T tween) where T : Tween
        {
            if (component == null)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                component = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        internal void Clear()
        {
            tweens.Clear();
        }

        internal void Kill(Tween tween, bool complete)
        {
            if (!tween.active || tween.isSequenced) return;
            if (complete && !tween.completed && !tween.TargetDestroyed)
            {
                Run(tween, () => tween.Goto(tween.duration));
            }
            tween.active = false;
            tweens.Remove(tween);
        }

        internal int KillTarget(object target, bool complete)
        {
            var killed = tweens.FindAll(t => ReferenceEquals(t.target, target));
            foreach (Tween tween in killed)
            {
                Kill(tween, complete);
            }
            return killed.Count;
        }

        internal void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active) continue;
                if (tween.TargetDestroyed)
                {
                    Kill(tween, false);
                    continue;
                }
                tween.elapsed += tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                if (!Run(tween, () => tween.Goto(tween.elapsed - tween.delay)))
                {
                    Kill(tween, false);
                }
            }
        }

        // Runs a step of a tween; an error in it or its callbacks is logged and ends the tween.
        private static bool Run(Tween tween, Func<bool> step)
        {
            try
            {
                return step();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
    }

    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Manager.Update();
        }

        private void OnDestroy()
        {
            DOTween.Manager.Clear();
        }
    }
}
