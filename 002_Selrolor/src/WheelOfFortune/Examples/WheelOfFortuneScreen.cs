/*
 * Example screen that wires a WheelOfFortune controller to its UI: a wheel view, spin, buy-token
 * and claim buttons, reward texts and an inventory readout. Awake hands the controller its
 * configuration, its token, date and reward-keeper services, and this screen as
 * ISpinEventsHandler. It then draws the UI for either a restored pending reward or the current
 * configuration. Button handlers show a loader and wait for callbacks from the wheel, payment
 * handler or reward solver, which redraw the affected parts. Update copies the controller's
 * rotation into the view while a spin runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.FenvaLin;

namespace Selrolor.WheelOfFortune.Examples
{
    [RequireComponent(typeof(WheelOfFortune))]
    public class WheelOfFortuneScreen : MonoBehaviour, ISpinEventsHandler
    {
        [SerializeField] private WoFWheelView WheelView;
        [SerializeField] private TwoStatesButton SpinWheelButton;
        [SerializeField] private TwoStatesButton BuyTokenButton;
        [SerializeField] private TwoStatesButton ClaimRewardButton;
        [SerializeField] private Text RewardName;
        [SerializeField] private Text RewardQuantity;
        [SerializeField] private Text SpinTokensCounter;
        [SerializeField] private WoFInventoryDisplay InventoryDisplay;

        /// <summary>
        /// Set in Awake from the required WheelOfFortune component when still null.
        /// </summary>
        private IWheelOfFortune wheelController;
        private ISpinTokenHandler tokenHandler = new WoFSpinTokenHandler();
        private IDateProvider dateProvider = new WoFDateProvider();
        private IRewardKeeper rewardKeeper = new WoFRewardKeeper();
        private WoFRewardSolver rewardSolver = new WoFRewardSolver();
        private WoFPaymentHandler paymentHandler = new WoFPaymentHandler();
        private WoFConfigurationProvider configsProvider = new WoFConfigurationProvider();

        /// <summary>
        /// Pairs a Button with a loader object and a label, so each action button can swap to a
        /// loading indicator while its request runs.
        /// </summary>
        [System.Serializable]
        private class TwoStatesButton
        {
            [SerializeField] private Button Button;
            [SerializeField] private GameObject Loader;
            [SerializeField] private Text Label;

            public void SetIsLoading(bool isLoading)
            {
                // Loading hides the button and shows the loader; finishing does the reverse.
                Button.gameObject.SetActive(!isLoading);
                Loader.SetActive(isLoading);
            }

            public void SetLabel(string text)
            {
                Label.text = text;
            }

            public void SetIsInteractable(bool isInteractable)
            {
                Button.interactable = isInteractable;
            }
        }

        private void Awake()
        {
            if (wheelController == null)
            {
                wheelController = GetComponent<WheelOfFortune>();
            }

            var configs = configsProvider.GetWheelOfFortuneConfigs();
            // The controller is initialised before the queries below, with this screen passed as
            // the spin events handler.
            wheelController.Init(configs, tokenHandler, dateProvider, rewardKeeper, this);

            // The IAP is loaded before IAPConfig is read; if it stays null, the buy label remains
            // empty and InitializeUI leaves the buy button disabled.
            paymentHandler.LoadSpinTokenIAP();

            BuyTokenButton.SetLabel(string.Empty);

            if (paymentHandler.IAPConfig != null)
            {
                BuyTokenButton.SetLabel(paymentHandler.IAPConfig.localizedPriceString);
            }

            // A restored pending reward draws the last configuration with that reward shown, so it
            // can be claimed before spinning again.
            if (wheelController.RestorePendingReward())
            {
                InitializeUI(wheelController.GetLastConfiguration(), wheelController.GetWonReward());
            }
            else
            {
                InitializeUI(wheelController.GetCurrentConfiguration());
            }
        }

        private void Update()
        {
            // The view is only written while a rotation has started and its angle differs from the
            // controller's.
            if (wheelController.IsRotationStarted() 
            && wheelController.GetRotationInDegrees() != WheelView.GetRotationInDegrees())
            {
                WheelView.SetRotationInDegrees(wheelController.GetRotationInDegrees());
            }
        }

        public void OnSpinButtonPressed()
        {
            // The loader stays until OnSpinStarted or OnSpinFailure resets the button.
            SpinWheelButton.SetIsLoading(true);
            wheelController.SpinTheWheel();
        }

        public void OnBuySpinTokenPressed()
        {
            BuyTokenButton.SetIsLoading(true);

            paymentHandler.BuySingleSpinToken(
                RefreshUIAfterBuyingTokenSuccessful,
                RefreshUIAfterBuyingTokenFailure);
        }

        /// <summary>
        /// Clears the stored player data via PlayerPrefsKeys and redraws from the current
        /// configuration.
        /// </summary>
        public void RemoveAllStoredData()
        {
            PlayerPrefsKeys.RemoveAllStoredData();
            InitializeUI(wheelController.GetCurrentConfiguration());
        }

        public void OnClaimRewardPressed()
        {
            ClaimRewardButton.SetIsLoading(true);
            rewardSolver.GiveRewardToPlayer(
                wheelController.GetWonReward(),
                OnRewardsGivenSuccessfully,
                RefreshUIAfterClaimingFailure);
        }

        /// <summary>
        /// Refreshes the wheel rewards, then redraws the UI once the pending reward is cleared, on
        /// either outcome of that clear.
        /// </summary>
        private void OnRewardsGivenSuccessfully()
        {
            wheelController.CleanAndRefreshRewards();
            rewardKeeper.ClearPendingReward(
                () => { InitializeUI(wheelController.GetCurrentConfiguration()); },
                () => { InitializeUI(wheelController.GetCurrentConfiguration()); });
        }

        public void OnSpinStarted()
        {
            RefreshUIAfterSpinStarted();
        }

        public void OnSpinFailure()
        {
            RefreshUIAfterSpinFailure();
        }

        public void OnSpinFinished()
        {
            ShowRewards();
        }

        /// <summary>
        /// Returns every control to a disabled, non-loading state and refreshes the token counter;
        /// InitializeUI then enables whatever applies.
        /// </summary>
        private void ResetUI()
        {
            SpinWheelButton.SetIsLoading(false);
            SpinWheelButton.SetIsInteractable(false);
            SpinWheelButton.SetLabel(wheelController.GetCurrentConfiguration().PriceInTokens + " spin tokens");

            ClaimRewardButton.SetIsLoading(false);
            ClaimRewardButton.SetIsInteractable(false);
            RewardName.text = RewardQuantity.text = string.Empty;

            BuyTokenButton.SetIsLoading(false);
            BuyTokenButton.SetIsInteractable(false);
            SpinTokensCounter.text = tokenHandler.GetNumberOfSpinTokens().ToString();
        }

        /// <summary>
        /// With a won reward, only the claim button is enabled; without one, spin is enabled when
        /// CanSpinTheWheel allows it. Buy is enabled whenever the IAP config loaded.
        /// </summary>
        private void InitializeUI(WoFConfiguration currentConfiguration, WoFReward wonReward = null)
        {
            ResetUI();

            if (wonReward != null)
            {
                RewardName.text = wonReward.Name;
                RewardQuantity.text = wonReward.Quantity.ToString();
                ClaimRewardButton.SetIsInteractable(true);
            }
            else
            {
                SpinWheelButton.SetIsInteractable(wheelController.CanSpinTheWheel());
            }

            InventoryDisplay.RefreshInventory();
            BuyTokenButton.SetIsInteractable(paymentHandler.IAPConfig != null);
            WheelView.SetData(currentConfiguration);
            WheelView.SetRotationInDegrees(wheelController.GetRotationInDegrees());
        }

        private void RefreshUIAfterBuyingTokenSuccessful()
        {
            BuyTokenButton.SetIsLoading(false);
            SpinTokensCounter.text = tokenHandler.GetNumberOfSpinTokens().ToString();
            // Spin becomes available again only if no rotation is running and the new tokens allow
            // a spin.
            SpinWheelButton.SetIsInteractable(!wheelController.IsRotationStarted() && wheelController.CanSpinTheWheel());
            InventoryDisplay.RefreshInventory();
        }

        private void RefreshUIAfterBuyingTokenFailure()
        {
            BuyTokenButton.SetIsLoading(false);
        }

        private void RefreshUIAfterSpinStarted()
        {
            SpinTokensCounter.text = tokenHandler.GetNumberOfSpinTokens().ToString();
            SpinWheelButton.SetIsLoading(false);
            SpinWheelButton.SetIsInteractable(false);
        }

        /// <summary>
        /// A failed spin re-enables the spin button after reloading the token count.
        /// </summary>
        private void RefreshUIAfterSpinFailure()
        {
            SpinTokensCounter.text = tokenHandler.GetNumberOfSpinTokens().ToString();
            SpinWheelButton.SetIsLoading(false);
            SpinWheelButton.SetIsInteractable(true);
        }

        private void RefreshUIAfterClaimingFailure()
        {
            ClaimRewardButton.SetIsLoading(false);
        }

        /// <summary>
        /// Called via OnSpinFinished; enables claiming and shows the controller's won reward.
        /// </summary>
        private void ShowRewards()
        {
            ClaimRewardButton.SetIsLoading(false);
            ClaimRewardButton.SetIsInteractable(true);

            RewardName.text = wheelController.GetWonReward().Name;
            RewardQuantity.text = wheelController.GetWonReward().Quantity.ToString();
        }
    }
}
