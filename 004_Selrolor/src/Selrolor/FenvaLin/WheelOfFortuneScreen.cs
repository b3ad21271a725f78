/*
 * Runs the wheel-of-fortune screen on top of the WheelOfFortune component on the same object. Init
 * must run before TransitionIn because it fetches that component and wires it to the token, date
 * and reward-keeper handlers, with this screen as the spin-event receiver. Init also loads the
 * spin-token purchases and sets the spin price. TransitionIn either restores and shows a pending
 * reward or shows the current configuration. The spin button spins, or buys one token and retries.
 * The wheel then calls OnSpinStarted, OnSpinFailure or OnSpinFinished. Claiming gives the reward
 * through the reward solver, refreshes the wheel and clears the pending reward. PurchaseTokenPack
 * and the getters serve the promotion modal.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.WheelOfFortune;
using FenvaLin.Player;
using GameAnalyticsSDK;
using Selrolor.Authentication.Data;
using Time = UnityEngine.Time;
using System;
using FenvaLin.Localization;
using FenvaLin.Progression;
using FenvaLin;
using Selrolor.Belvinia.Entities;
using Selrolor.Progression.Timer;
using FenvaLin.Progression.Timer;
using UnityEngine.Purchasing;
using FenvaLin.Leagues;
using FenvaLin.Shop;
using DG.Tweening;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using FenvaLin.Galleries;
using FenvaLin.ResourcesManagement;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// Guarantees that the GetComponent call in Init finds a wheel component.
    /// </summary>
    [RequireComponent(typeof(WheelOfFortune.WheelOfFortune))]
    public class WheelOfFortuneScreen : AbstractScreen, ISpinEventsHandler
    {
        [Header("Wheel of Fortune")]
        [SerializeField]
        private WoFScreenUIHandler UIHandler;

        /// <summary>
        /// Null until Init runs; every other method that uses it depends on Init having run first.
        /// </summary>
        private IWheelOfFortune wheelController;

        private ISpinTokenHandler tokenHandler = new WoFSpinTokenHandler();
        private IDateProvider dateProvider = new WoFDateProvider();
        private IRewardKeeper rewardKeeper = new WoFRewardKeeper();

        private WoFRewardSolver rewardSolver = new WoFRewardSolver();
        private WoFPaymentHandler paymentHandler = new WoFPaymentHandler();
        private WoFPromotionHandler promotionHandler = new WoFPromotionHandler();

        private void Update()
        {
            UIHandler.DoUpdate(wheelController);
        }

        public void Init()
        {
            // On repeated Init calls the cached component is reused, but its Init and the IAP
            // loading run again.
            if(wheelController == null)
            {
                wheelController = GetComponent<WheelOfFortune.WheelOfFortune>();
            }

            var configurations = GameDataManager.Instance.WheelOfFortuneConfigs;

            wheelController.Init(configurations, tokenHandler, dateProvider, rewardKeeper, this);
            paymentHandler.LoadSpinTokenIAP();

            // Stays empty when no single-token package is loaded. Otherwise it is the uppercased
            // localized label, a newline, and the store's localized price, or nothing after the
            // newline if the store has no product.
            string priceString = string.Empty;
            if(paymentHandler.spinTokenPackage != null)
            {
                Product product = IAPManager.Instance.GetStoreProduct(paymentHandler.spinTokenPackage.Content.StoreId);
                priceString = LocalizationManager.Instance.GetLocalizedString("ID_WOF_SPIN_BUTTON").ToUpper()
                    + "\n" + (product == null ? string.Empty : product.metadata.localizedPriceString);
            }


            UIHandler.SetSpinPrice(priceString);
            // Gives the promotion handler the pack price and its spin count, read from the payment
            // handler loaded just above.
            promotionHandler.Init(GetTokenPackIAPPriceString(), GetTokenPackIAPSpinsAmount());
        }

        public override void TransitionIn()
        {
            base.TransitionIn();

            // When a reward from an earlier spin is still pending, it is shown with both spin
            // flags false so the player can only claim it.
            if(wheelController.RestorePendingReward())
            {
                WoFRewardFenvaLin reward = wheelController.GetWonReward() as WoFRewardFenvaLin;
                rewardSolver.GenerateBikePartsIfNeeded(reward);
                UIHandler.InitializeUI(wheelController.GetLastConfiguration(), false, false, tokenHandler.GetNumberOfSpinTokens(), reward);
            }
            else
            {
                // A spin is available if the wheel allows one now or a single token can be bought.
                // Affordability is checked separately: a price of 3 tokens with 2 held gives
                // false.
                bool anySpinAvailable = wheelController.CanSpinTheWheel() || paymentHandler.spinTokenPackage != null;

                WoFConfiguration currentConfig = wheelController.GetCurrentConfiguration();
                bool playerCanAffordSpin = currentConfig.PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();

                UIHandler.InitializeUI(currentConfig, anySpinAvailable, playerCanAffordSpin, tokenHandler.GetNumberOfSpinTokens());
            }
        }

        /// <summary>
        /// Called when the button responsible for performing a spin is pressed
        /// </summary>
        public void OnSpinButtonPressed()
        {
            UIHandler.OnSpinButonPressed();

            // If the wheel cannot spin, a single token is bought instead. Its success callback
            // calls this method again so the check repeats with the new token. If there is also no
            // package, only the UI handler's press reaction happens.
            if(wheelController.CanSpinTheWheel())
            {
                PlayerProfile.Instance.SetStepDone("WoFUsed");
                wheelController.SpinTheWheel();
            }
            else if(paymentHandler.spinTokenPackage != null)
            {
                paymentHandler.BuySingleSpinToken(() =>
                {
                    Singleton<SoundManager>.Instance.PlaySound("BUY", false);

                    OnSpinButtonPressed();
                    GameAnalytics.NewDesignEvent("WoF:IAP:SingleTokenBought");
                }, () =>
                {
                    // On a failed purchase the affordability flag is recomputed from the current
                    // configuration and the token count.
                    bool playerCanAffordSpin = wheelController.GetCurrentConfiguration().PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
                    UIHandler.RefreshUIAfterSpinFailure(playerCanAffordSpin);
                });
            }
        }

        /// <summary>
        /// Called when the claim button on the rewards panel is pressed
        /// </summary>
        public void OnClaimRewardPressed()
        {
            UIHandler.OnClaimRewardPressed();

            // Success leads to OnRewardsGivenSuccessfully. Failure goes straight to the UI handler
            // so the claim can be retried.
            rewardSolver.GiveRewardToPlayer(wheelController.GetWonReward() as WoFRewardFenvaLin, wheelController.GetLastConfiguration(), OnRewardsGivenSuccessfully, UIHandler.RefreshUIAfterClaimingFailure);
        }

        /// <summary>
        /// Called when the spin animation has started
        /// </summary>
        public void OnSpinStarted()
        {
            SendSpinStartedAnalytics();
            // The player profile is refreshed once the spin has started; its callback is empty.
            PlayerProfile.Instance.UpdateProfile(() => { });
            UIHandler.RefreshUIAfterSpinStarted();
        }

        /// <summary>
        /// Called if there was a problem during the spin (e.g. the server didn't respond/returned an error/whatever)
        /// </summary>
        public void OnSpinFailure()
        {
            SendSpinFailureAnalytics();
            bool playerCanAffordSpin = wheelController.GetCurrentConfiguration().PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
            UIHandler.RefreshUIAfterSpinFailure(playerCanAffordSpin);
        }

        /// <summary>
        /// Called when the spin animation has finished and the player can view his reward
        /// </summary>
        public void OnSpinFinished()
        {
            // Bike parts are generated before the reward is shown, as on the pending-reward path
            // of TransitionIn.
            WoFRewardFenvaLin reward = wheelController.GetWonReward() as WoFRewardFenvaLin;
            rewardSolver.GenerateBikePartsIfNeeded(reward);
            UIHandler.ShowRewards(reward);
            UIHandler.ShowRewardsAnimation(reward);
        }

        /// <summary>
        /// Designated callback for when rewards reward has been given 
        /// </summary>
        private void OnRewardsGivenSuccessfully()
        {
            // The wheel and the main UI are refreshed before the pending reward is cleared. Both
            // outcomes of the clear rebuild the screen; on failure the profile is also updated.
            wheelController.CleanAndRefreshRewards();
            (ScreenManager.Instance as FENVALINScreenManager).refreshUI();

            rewardKeeper.ClearPendingReward(() =>
            {
                RefreshUIWhenRewardsGiven();
            }, () =>
            {
                RefreshUIWhenRewardsGiven();
                PlayerProfile.Instance.UpdateProfile(() => { });
            });
        }

        /// <summary>
        /// Rebuilds the same idle state as the non-pending branch of TransitionIn, then plays a
        /// sound.
        /// </summary>
        private void RefreshUIWhenRewardsGiven()
        {
            bool anySpinAvailable = wheelController.CanSpinTheWheel() || paymentHandler.spinTokenPackage != null;

            WoFConfiguration currentConfig = wheelController.GetCurrentConfiguration();
            bool playerCanAffordSpin = currentConfig.PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();

            UIHandler.InitializeUI(currentConfig, anySpinAvailable, playerCanAffordSpin, tokenHandler.GetNumberOfSpinTokens());

            Singleton<SoundManager>.Instance.PlaySound("TRAINING_SPEEDUP", false);
        }

        private void SendSpinStartedAnalytics()
        {
            GameAnalytics.NewDesignEvent("WoF:SpinState:Started");

            int numberOfSpinsPerformedToday = tokenHandler.GetNumberOfSpinsPerformedToday();
            // Uses the configuration of the spin that just started: a price of 0 counts as free.
            if(wheelController.GetLastConfiguration().PriceInTokens == 0)
            {
                GameAnalytics.NewDesignEvent("WoF:Spin:Free");
            }
            else
            {
                // The first spin of the day is not counted as premium. For example, 3 spins today
                // sends "WoF:Spin:Premium2", and 101 spins sends "WoF:Spin:Premium100plus".
                int numberOfPremiumSpins = numberOfSpinsPerformedToday - 1;
                GameAnalytics.NewDesignEvent("WoF:Spin:Premium" + (numberOfPremiumSpins < 100 ? numberOfPremiumSpins.ToString() : "100plus"));
            }

            GameAnalytics.NewDesignEvent("WoF:DailySpins", numberOfSpinsPerformedToday);
        }

        private void SendSpinFailureAnalytics()
        {
            GameAnalytics.NewDesignEvent("WoF:SpinState:Failure");
        }

        private void SendSpinFinishedAnalytics()
        {
            GameAnalytics.NewDesignEvent("WoF:SpinState:Finished");
        }

        /// <summary>
        /// On success this switches to this screen, shows the back button and records the token
        /// date, and only then runs the optional callback. No failure handler is passed.
        /// </summary>
        public void PurchaseTokenPack(System.Action callback = null)
        {
            paymentHandler.BuySpinTokenPack(() =>
            {
                GameAnalytics.NewDesignEvent("WoF:IAP:TokenPackBought");

                ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).WheelOfFortuneScreen);
                (ScreenManager.Instance as FENVALINScreenManager).topUI.ShowBackButton();
                PlayerProfile.Instance.SetDateOfLastWoFTokenUsed();

                if(callback != null)
                {
                    callback();
                }
            }, null);
        }

        /// <summary>
        /// Reloads the IAP packages without redoing the rest of Init.
        /// </summary>
        public void LoadSpinTokenIAP()
        {
            paymentHandler.LoadSpinTokenIAP();
        }

        /// <summary>
        /// Passes through the pack package held by the payment handler; it depends on
        /// LoadSpinTokenIAP having run.
        /// </summary>
        public IAPPackage GetTokenPackIAP()
        {
            return paymentHandler.spinTokenPackPackage;
        }

        public string GetTokenPackIAPPriceString()
        {
            return paymentHandler.GetSpinTokenPackPriceString();
        }

        public int GetTokenPackIAPSpinsAmount()
        {
            return paymentHandler.GetSpinTokenPackSpinsAmount();
        }
    }
}
