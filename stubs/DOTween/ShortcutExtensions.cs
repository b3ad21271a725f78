// Stand-in for DOTween's shortcut extensions (DG.Tweening): tweens that move a Transform, a RectTransform, a CanvasGroup
// or a uGUI Graphic/Image value, with that object as the tween's target (DOKill kills the target's tweens).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static TweenerCore<T, T, NoOptions> Create<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var tween = new TweenerCore<T, T, NoOptions>(getter, setter, endValue, duration, lerp) { target = target };
            return DOTween.Manager.Add(tween);
        }

        internal static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Manager.KillTarget(target, complete);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Create(target, () => target.position, v => target.position = v, endValue, duration, (a, b, t) => Snap(a + (b - a) * t, snapping));
        }

        public static TweenerCore<float, float, NoOptions> DOMoveX(this Transform target, float endValue, float duration)
        {
            return Create(target, () => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<float, float, NoOptions> DOMoveY(this Transform target, float endValue, float duration)
        {
            return Create(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Create(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<float, float, NoOptions> DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Create(target, () => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<float, float, NoOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Create(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        // Turns each axis the short way round from the current angles to the given ones.
        public static TweenerCore<Vector3, Vector3, NoOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return Create(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration,
                (a, b, t) => a + new Vector3(ShortWay(a.x, b.x), ShortWay(a.y, b.y), ShortWay(a.z, b.z)) * t);
        }

        private static float ShortWay(float from, float to)
        {
            float delta = (to - from) % 360f;
            return delta > 180f ? delta - 360f : delta < -180f ? delta + 360f : delta;
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Create(target, () => target.localScale, v => target.localScale = v, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        // Pushes the scale by `punch` and lets it swing back to where it was: `vibrato` swings a second (at least two),
        // fading out linearly, the swings to the other side scaled by `elasticity`.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int swings = Math.Max(2, (int)(vibrato * duration));
            return Create(target, () => target.localScale, v => target.localScale = v, target.localScale, duration, (start, end, t) =>
            {
                float wave = (float)Math.Sin(t * swings * Math.PI);
                return start + punch * ((1f - t) * (wave < 0f ? wave * elasticity : wave));
            }).SetEase(Ease.Linear);
        }
    }

    public static class ShortcutExtensions46
    {
        public static TweenerCore<float, float, NoOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Create(target, () => target.alpha, a => target.alpha = a, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<float, float, NoOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Create(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<Color, Color, NoOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Create(target, () => target.color, c => target.color = c, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<float, float, NoOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Create(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<Vector2, Vector2, NoOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Create(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, (a, b, t) => (Vector2)ShortcutExtensions.Snap(a + (b - a) * t, snapping));
        }

        public static TweenerCore<Vector2, Vector2, NoOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return ShortcutExtensions.Create(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, (a, b, t) => a + (b - a) * t);
        }
    }
}
