using System;
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialFade : MonoBehaviour
{
	[SerializeField]
	Image Fade;

	float timer;
	float animationTime;
	bool isFinished = true;


	#region Callbacks

	System.Action finishCallback;

	#endregion


	void Update()
	{
		if (!isFinished)
		{
			// Scaled delta time, so the fade slows down along with Time.timeScale.
			timer += Time.deltaTime;
			if (timer < animationTime)
			{
				// Alpha rises linearly from 0 to 1. For example, with animTime 2, alpha is 0.25
				// after 0.5 s.
				Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, timer / animationTime);
			}
			else
			{
				// The last frame forces opaque black, replacing the image's RGB too. isFinished is
				// set before the callback, so the callback runs once per ShowFade.
				Fade.color = Color.black;
				isFinished = true;

				if (finishCallback != null)
				{
					finishCallback();
				}
			}
		}
	}

	/// <summary>
	/// Method which invoke IngameTutorialFade
	/// IngameTutorialFade is an image changing its alpha channel (opacity)
	/// </summary>
	/// <param name="animTime">Fade Animation Time</param>
	/// <param name="callback">Callback calling after animation end</param>
	public void ShowFade(float animTime, Action callback)
	{
		Fade.color = new Color(Fade.color.r, Fade.color.g, Fade.color.b, 0);

		gameObject.SetActive(true);
		isFinished = false;
		animationTime = animTime;
		timer = 0;

		finishCallback = callback;
	}
}
