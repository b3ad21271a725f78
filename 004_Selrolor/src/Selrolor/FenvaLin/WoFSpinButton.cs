/*
 * Animates the wheel's spin button and switches its loader and labels. Update pulses scale and
 * glow while the button is interactable, and holds a pressed size with no glow otherwise. SetState
 * drives both the loader animator and that interactable flag, so it also decides which of the two
 * animations Update plays.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class WoFSpinButton : MonoBehaviour
    {
        [SerializeField] private Text SpinTokenPrice;
        [SerializeField] private TextMeshProUGUI SpinTokenLabel;
        [SerializeField] private Animator Loader;
        [SerializeField] private Button SpinButton;
        [SerializeField] private Image Glow;

        [SerializeField] private float minButtonSize = 0.93f;
        [SerializeField] private float maxButtonSize = 1.02f;
        [SerializeField] private float pressedButtonSize = 0.9f;
        [SerializeField] private float animationOffset = 0.5f;
        [SerializeField] private float animationSpeed = 2f;
        [SerializeField] private float loaderAnimSpeed = 0.2f;

        private void Update()
        {
            if (SpinButton.interactable)
            {
                // f runs from 0 to 1 twice per sine period. With animationSpeed 2 there is one
                // pulse every π/2 ≈ 1.57 seconds, scaling between minButtonSize and maxButtonSize
                // and fading the glow alpha along with it.
                float f = Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * animationSpeed + animationOffset));
                SpinButton.transform.localScale = Vector3.one * Mathf.Lerp(minButtonSize, maxButtonSize, f);
                Glow.color = new Color(Glow.color.r, Glow.color.g, Glow.color.b, f);
            }
            else
            {
                SpinButton.transform.localScale = Vector3.one * pressedButtonSize;
                Glow.color = new Color(Glow.color.r, Glow.color.g, Glow.color.b, 0f);
            }
        }

        public void SetPriceLabel(string text)
        {
            SpinTokenPrice.text = text;
        }

        public void SetState(bool isLoading, bool isInteractable)
        {
            // Loader speed is set on every call; disabling the animator pauses the loader's
            // animation but leaves its object as it is.
            Loader.speed = loaderAnimSpeed;
            Loader.enabled = isLoading;
            SpinButton.interactable = isInteractable;
        }

        public void SetVisibleLabel(bool spinLabelVisible)
        {
            // Exactly one of the two labels is shown: true shows the token label, false shows the
            // price text.
            SpinTokenPrice.gameObject.SetActive(!spinLabelVisible);
            SpinTokenLabel.gameObject.SetActive(spinLabelVisible);
        }
    }
}
