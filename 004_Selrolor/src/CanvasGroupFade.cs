using DG.Tweening;
using UnityEngine;

namespace FenvaLin.GUI
{
    // Fades a canvas group from one alpha to another
    public static class CanvasGroupFade
    {
        public static Tweener Fade(this CanvasGroup canvasGroup, float from, float to, float duration)
        {
            canvasGroup.alpha = from;
            return canvasGroup.DOFade(to, duration);
        }
    }
}
