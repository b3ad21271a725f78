/*
 * Drives the wheel of fortune screen's visuals from a wheel controller, through the spin and claim
 * flow. InitializeUI resets the screen and fills the wheel. It then switches background,
 * particles, lights and footer text between a free and a premium look, depending on whether the
 * configuration's token price is zero. DoUpdate copies the controller's rotation onto the wheel
 * view, feeds rotation progress to the active lights, sets the loop sound's pitch from the spin
 * speed, and pulses the title, glow and claim button. The other public methods move the spin and
 * claim buttons through their pressed, started, failed and reward states.
 */
using DG.Tweening;
using Selrolor.WheelOfFortune;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class WoFScreenUIHandler : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private WoFWheelView WheelView;
        [SerializeField] private WoFLightsAnimator FreeLightsAnimator;
        [SerializeField] private WoFLightsAnimator PaidLightsAnimator;
        [SerializeField] private CanvasParticleEmitter Confetti;
        [SerializeField] private CanvasParticleEmitter Stars;
        [SerializeField] private CanvasParticleEmitter PaidGlowParticles;
        [SerializeField] private CanvasParticleEmitter FreeGlowParticles;
        [SerializeField] private WoFSpinButton SpinButton;
        [SerializeField] private TextMeshProUGUI Message;
        [SerializeField] private TextMeshProUGUI Title;
        [SerializeField] private Button ClaimRewardButton;
        [SerializeField] private GameObject ClaimRewardLoader;
        [SerializeField] private TextMeshProUGUI ClaimRewardButtonLabel;
        [SerializeField] private Image BgGlow;
        [SerializeField] private List<Image> PaintableBgParts;
        [SerializeField] private List<ReplaceableImage> ReplaceableBgParts;

        [Header("Parameters")]
        [SerializeField] private AnimationCurve BgGlowAnimation;
        [SerializeField] private AnimationCurve TitleColorAnimation;
        [SerializeField] private AnimationCurve ClaimButtonSizeAnimation;

        /// <summary>
        /// Set by ChangeActiveLights to whichever of the free or paid animators is shown.
        /// </summary>
        private WoFLightsAnimator activeLightsAnimator;
        /// <summary>
        /// Holds the loop sound from RefreshUIAfterSpinStarted until ShowRewardsAnimation clears
        /// it; DoUpdate changes pitch only while it is set.
        /// </summary>
        private AudioSource rotationSound;
        /// <summary>
        /// Smoothed rotation step in degrees per update, used to set the sound pitch.
        /// </summary>
        private float rotationDifference;
        private float rotationDifferenceFactor = 0.2f;

        /// <summary>
        /// Scales the step by frame rate. At 60 frames per second the modifier is 60 × 0.00125 =
        /// 0.075, so a step of about 13.3 degrees per frame gives a pitch of 1.
        /// </summary>
        private float soundSpeedModifier { get { return (1f / Time.deltaTime) * 0.00125f; } }

        public void DoUpdate(IWheelOfFortune wheelController)
        {
            // The title's bottom vertex colors pulse between white and gold along the curve; the
            // top colors are kept as they are.
            Color c = Color.Lerp(Color.white, new Color(0.917f, 0.67f, 0.01f), TitleColorAnimation.Evaluate(Time.realtimeSinceStartup));
            Title.colorGradient = new VertexGradient(Title.colorGradient.topLeft, Title.colorGradient.topRight, c, c);

            if (wheelController.IsRotationStarted())
            {
                // When the controller's rotation equals the view's last rotation, the sound, view
                // and lights are left unchanged.
                if (wheelController.GetRotationInDegrees() != WheelView.GetRotationInDegrees())
                {
                    if (rotationSound != null)
                    {
                        // Exponential smoothing moves the value 20% toward the latest step.
                        // Example: starting from 0 with a step of 10 degrees, it becomes 2, then
                        // 3.6 after a second equal step.
                        rotationDifference += (wheelController.GetRotationInDegrees() - WheelView.GetRotationInDegrees() - rotationDifference) * rotationDifferenceFactor;
                        // Clamped at zero, so a backward step cannot give a negative pitch.
                        rotationSound.pitch = Mathf.Max(rotationDifference * soundSpeedModifier, 0f);
                    }
                    WheelView.SetRotationInDegrees(wheelController.GetRotationInDegrees());

                    if (activeLightsAnimator != null)
                    {
                        activeLightsAnimator.SetCurrentProgress(wheelController.GetRotationProgress());
                    }
                }
            }
            else
            {
                // While no rotation has started, the glow alpha pulses between 0.5 and 1.
                BgGlow.color = new Color(BgGlow.color.r, BgGlow.color.g, BgGlow.color.b, Mathf.Lerp(0.5f, 1f, BgGlowAnimation.Evaluate(Time.realtimeSinceStartup)));
            }

            if (ClaimRewardButton.interactable)
            {
                // Only an interactable claim button pulses. ResetUI makes it non-interactable and
                // ShowRewards turns it back on.
                ClaimRewardButton.transform.localScale = Vector3.one * ClaimButtonSizeAnimation.Evaluate(Time.realtimeSinceStartup);
            }
        }

        /// <summary>
        /// ResetUI runs first, so state from an earlier spin is cleared before the new
        /// configuration is shown. When a won reward is passed, the claim state is shown instead of
        /// setting up the spin button; tokenCount only affects the premium footer text.
        /// </summary>
        public void InitializeUI(WoFConfiguration currentConfiguration, bool spinButtonInteractable, bool spinLabelVislbe, int tokenCount, WoFRewardFenvaLin wonReward = null)
        {
            ResetUI();

            WheelView.SetData(currentConfiguration);
            SetBackground(currentConfiguration.PriceInTokens == 0, tokenCount);


            if (wonReward != null)
            {
                ShowRewards(wonReward);
            }
            else
            {
                SpinButton.SetState(false, spinButtonInteractable);
                SpinButton.SetVisibleLabel(spinLabelVislbe);
            }
        }

        public void ShowRewards(WoFRewardFenvaLin wonReward)
        {
            // Footer text is the localized prefix followed by the reward's quantity and localized
            // name, separated by spaces.
            string message = (global::FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_WOF_FOOTER_REWARD") + " " + wonReward.Quantity + " " + wonReward.LocalizedName) ;
            ClaimRewardButton.gameObject.SetActive(true);
            ClaimRewardButton.interactable = true;
            ClaimRewardButtonLabel.color = Color.white;
            ClaimRewardLoader.gameObject.SetActive(false);
            Message.text = message;
        }

        public void ShowRewardsAnimation(WoFRewardFenvaLin wonReward)
        {
            // Clearing rotationSound stops DoUpdate from adjusting the stopped loop, and the
            // smoothed step starts again from zero on the next spin.
            rotationDifference = 0f;
            rotationSound = null;
            SoundManager.Instance.StopSound("WOF_SOUND_LOOP");
            SoundManager.Instance.PlaySound("COLLECT_POINTS");
            SoundManager.Instance.PlaySound("PODIUM");
            // Punches only the glow's vertical scale; ResetUI kills this tween and restores scale
            // one.
            BgGlow.rectTransform.DOPunchScale(new Vector3(0f, 0.2f, 0f), 0.5f, 1);
            Confetti.RestartEmitter();
            WheelView.GreyOutRewards(wonReward);
        }

        public void OnSpinButonPressed()
        {
            // The popup and loading, non-interactable button stay until RefreshUIAfterSpinStarted
            // or RefreshUIAfterSpinFailure hides the popup.
            Helpers.ShowWaitingPopup(true);
            SpinButton.SetState(true, false);
            SoundManager.Instance.PlaySound("MENU_POPUP");
        }

        public void SetSpinPrice(string spinPrice)
        {
            SpinButton.SetPriceLabel(spinPrice);
        }

        public void OnClaimRewardPressed()
        {
            ClaimRewardButton.gameObject.SetActive(false);
            ClaimRewardLoader.gameObject.SetActive(true);
            SoundManager.Instance.PlaySound("CLAIM_REWARD");
        }

        public void RefreshUIAfterSpinStarted()
        {
            Helpers.ShowWaitingPopup(false);
            SpinButton.SetState(false, false);
            // The glow is held at full alpha, because DoUpdate pulses it only while rotation has
            // not started.
            BgGlow.color = new Color(BgGlow.color.r, BgGlow.color.g, BgGlow.color.b, 1f);
            // The looping sound is kept so that DoUpdate can set its pitch.
            rotationSound = SoundManager.Instance.PlaySound("WOF_SOUND_LOOP", true);
        }

        public void RefreshUIAfterSpinFailure(bool spinLabelVisible)
        {
            Helpers.ShowWaitingPopup(false);
            SpinButton.SetState(false, true);
            SpinButton.SetVisibleLabel(spinLabelVisible);
        }

        public void RefreshUIAfterClaimingFailure()
        {
            // Undoes OnClaimRewardPressed, showing the claim button again and hiding the loader so
            // the claim can be retried.
            ClaimRewardButton.gameObject.SetActive(true);
            ClaimRewardLoader.gameObject.SetActive(false);
        }

        private void SetBackground(bool freeSpin, int numberOfPremiumSpinTokens)
        {
            // Picks the free tint when freeSpin is true and the premium tint otherwise, for every
            // paintable part.
            Color c = freeSpin ? new Color(0.3f, 0.9f, 1f) : new Color(1f, 0.69f, 0f , 31f);

            for (int i = 0; i < PaintableBgParts.Count; i++)
            {
                PaintableBgParts[i].color = c;
            }

            for (int i = 0; i < ReplaceableBgParts.Count; i++)
            {
                ReplaceableBgParts[i].Image.sprite = freeSpin ? ReplaceableBgParts[i].FreeSprite: ReplaceableBgParts[i].PremiumSprite;
                ReplaceableBgParts[i].Image.transform.localScale = freeSpin ? ReplaceableBgParts[i].FreeScale : ReplaceableBgParts[i].PremiumScale;
            }

            ChangeActiveParticles(freeSpin);
            ChangeActiveLights(freeSpin);
            ChangeParticlesColor(freeSpin);

            if (freeSpin)
            {
                Message.text = global::FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_WOF_FOOTER_FREE_SPIN");
            }
            else
            {
                // With more than one token, the count replaces the {1} placeholder; zero or one
                // token uses the single premium-spin text.
                if (numberOfPremiumSpinTokens > 1)
                {
                    Message.text = global::FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_PREMIUM_SPIN_TOKEN_MORE").Replace("{1}", numberOfPremiumSpinTokens.ToString());
                }
                else
                {
                    Message.text = global::FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_WOF_FOOTER_PREMIUM_SPIN");
                }
            }
        }

        private void ChangeActiveParticles(bool freeSpin)
        {
            // Both emitters restart before one is hidden, so the visible one starts fresh.
            FreeGlowParticles.RestartEmitter();
            PaidGlowParticles.RestartEmitter();

            FreeGlowParticles.gameObject.SetActive(freeSpin);
            PaidGlowParticles.gameObject.SetActive(!freeSpin);            
        }

        private void ChangeActiveLights(bool freeSpin)
        {
            FreeLightsAnimator.gameObject.SetActive(freeSpin);
            PaidLightsAnimator.gameObject.SetActive(!freeSpin);
            activeLightsAnimator = freeSpin ? FreeLightsAnimator : PaidLightsAnimator;
        }

        private void ChangeParticlesColor(bool freeSpin)
        {
            // Confetti and stars share the same palette array, chosen by spin type.
            Color[] particleColors = freeSpin ? freeColors : premiumColors;
            Confetti.ParticleColorsArray = particleColors;
            Stars.ParticleColorsArray = particleColors;
        }

        private void ResetUI()
        {
            // Restores the pre-spin state: the spin button is idle and non-interactable, the claim
            // button is shown but disabled and greyed, glow tweens are killed and the wheel is at
            // zero rotation.
            SpinButton.SetState(false, false);
            SpinButton.SetVisibleLabel(true);
            ClaimRewardButton.gameObject.SetActive(true);
            ClaimRewardButton.interactable = false;
            ClaimRewardButtonLabel.color = new Color(0.75f, 0.75f, 0.75f);
            ClaimRewardLoader.gameObject.SetActive(false);
            BgGlow.DOKill();
            BgGlow.rectTransform.localScale = Vector3.one;
            WheelView.SetRotationInDegrees(0f);
        }

        private static readonly Color[] freeColors = new Color[]
        {
            new Color(0f, 0f, 0.85f),
            new Color(0.33f, 0.75f, 1f),
            new Color(0.22f, 0.36f, 0.6f),
            Color.cyan,
            new Color(0.2f, 0.4f, 1f),
            new Color(0f, 0.4f, 1f),
            new Color(0.4f, 0.6f, 0.9f)
        };

        private static readonly Color[] premiumColors = new Color[]
        {
            Color.yellow,
            Color.red,
            new Color(1f, 0.75f, 0f),
            new Color(1f, 0.8f, 0.2f),
            new Color(1f, 0.9f, 0.2f),
            new Color(1f, 0.5f, 0.5f),
            new Color(0.93f, 0.22f, 0.55f)
        };

        /// <summary>
        /// Serializable, so each entry can hold a sprite and scale for the free and premium looks,
        /// set in the inspector.
        /// </summary>
        [System.Serializable]
        private class ReplaceableImage
        {
            public Image Image;
            public Sprite FreeSprite;
            public Sprite PremiumSprite;
            public Vector3 FreeScale;
            public Vector3 PremiumScale;
        }
    }
}
