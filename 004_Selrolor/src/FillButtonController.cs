/*
 * Animates a two-state fill button with DOTween: switching state swaps which icon is shown by
 * scaling one to 1 and the other to 0 and rotates the cross, and a touch while active plays a
 * short squash-and-bounce on the icon and cross.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;

public class FillButtonController : TwoStatesButton
{
	//Objects on Canvas
	public RectTransform AbleToFill;
	public RectTransform UnableToFill;
	public RectTransform Cross;

	public GameObject PrefabParticle;

	public override void Disable()
	{
		UnableToFill.DOScale(1f, 1f)
					.SetEase(Ease.OutBack);

		AbleToFill.DOScale(0f, 1f);

		Cross.DOLocalRotate(new Vector3(0, 0, -45), 1f)
			.SetEase(Ease.OutBack);
		base.Disable();
	}

	public override void Enable()
	{
		AbleToFill.DOScale(1f, 1f)
					.SetEase(Ease.OutBack);

		UnableToFill.DOScale(0f, 1f);

		Cross.DOLocalRotate(new Vector3(0, 0, 0), 1f)
			.SetEase(Ease.OutBack);
		base.Enable();
	}

	public override void OnTouch()
	{
		if (active)
		{
			// Killing running tweens first keeps an unfinished Enable grow from competing with
			// this pulse, for example when tapped during the one-second scale-up.
			AbleToFill.DOKill();
			AbleToFill.localScale = new Vector3(0.8f, 0.8f, 1f);
			AbleToFill.DOScale(1f, 2f).SetEase(Ease.OutElastic);
			Cross.localScale = new Vector3(0.8f, 0.8f, 1f);
			Cross.DOScale(Vector3.one, 1f);
		}
	}

	public override void Reset()
	{
		base.Reset();
		// new Vector3() is all zeros, so after the base reset the disabled-state icon starts
		// hidden.
		UnableToFill.localScale = new Vector3();
	}
}
