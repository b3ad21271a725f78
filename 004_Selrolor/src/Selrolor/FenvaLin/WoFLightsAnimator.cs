/*
 * Colours a set of light images from one shared progress value. Each light maps the progress
 * through its own curve and blends between its own start and end colours.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class WoFLightsAnimator : MonoBehaviour
    {
        [SerializeField]
        private LightObject[] LightObjects;

        public void SetCurrentProgress(float progress)
        {
            for(int i = 0; i < LightObjects.Length; ++i)
            {
                LightObjects[i].SetProgress(progress);
            }
        }

        [Serializable]
        private class LightObject
        {
            [SerializeField]
            private Image lightImage;
            [SerializeField]
            private Color startColor;
            [SerializeField]
            private Color endColor;

            [SerializeField]
            private AnimationCurve lightAnimationPace = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            public void SetProgress(float progress)
            {
                // Color.Lerp clamps its factor to 0–1; a curve value of 0.5 gives the midpoint of
                // the two colours.
                lightImage.color = Color.Lerp(startColor, endColor, lightAnimationPace.Evaluate(progress));
            }
        }
    }
}
