/*
 * Fades a CanvasGroup with DOTween. Both methods activate the object, set its alpha to the start
 * value at once and return the tween so callers can chain on it. AutoFade also deactivates the
 * object when the fade finishes at an alpha of zero or below.
 */
using DG.Tweening;
using Persistence.Entities;
using FenvaLin.Player.ChallengeCardSystem;
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour
{

	public static DG.Tweening.Tweener Fade(CanvasGroup canvasGroup, float startValue, float endValue, float time = 0.5f, float delay = 0)
	{
		canvasGroup.gameObject.SetActive(true);

		canvasGroup.alpha = startValue;
		return canvasGroup.DOFade(endValue, time).SetDelay(delay);
	}

	public static DG.Tweening.Tweener AutoFade(CanvasGroup canvasGroup, float startValue, float endValue, float time = 0.5f, float delay = 0)
	{

		canvasGroup.gameObject.SetActive(true);

		canvasGroup.alpha = startValue;

		return canvasGroup.DOFade(endValue, time).SetDelay(delay).OnComplete(delegate ()
		{
			// Only an end value of 0 or below hides the object; a fade ending at 0.5, for example,
			// leaves it active.
			if (endValue <= 0)
			{
				canvasGroup.gameObject.SetActive(false);
			}
		});
	}
}
