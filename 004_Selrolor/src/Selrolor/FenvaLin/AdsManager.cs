using System;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using Selrolor.Belvinia.Entities;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    // The game's ads rules. The player gets the first player type configuration ("Ads_Config..." settings) whose
    // conditions he meets, and the rewards configuration ("AdsRewards_Config...") of the same name ending.
    // An interstitial is due after the configured number of stages; a rewarded ad (bigger race reward, stamina
    // refill, bike upgrade speed-up) may be offered once the player has played the drawn number of gameplays
    // since the last one, for the ad types his player type allows (multiplier above 0).
    // The ad network is outside the game: StandInAdNetwork (stubs/) says whether an ad is ready and shows it.
    public class AdsManager : Singleton<AdsManager>
    {
        public enum TypeOfRewardedAdvertisement
        {
            INCREASE_REWARD,
            STAMINA_REFILL,
            SPEEDUP_UPGRADE
        }

        private const string PLAYER_TYPES_SETTINGS_NAME = "Ads_Config";
        private const string REWARDS_SETTINGS_NAME = "AdsRewards_Config";

        private List<AdsPlayerTypeConfiguration> playerTypeConfigurations = new List<AdsPlayerTypeConfiguration>();
        private List<AdsRewardsConfiguration> rewardsConfigurations = new List<AdsRewardsConfiguration>();

        public AdsPlayerTypeConfiguration playerConfiguration { get; private set; }
        public AdsRewardsConfiguration rewardsConfiguration { get; private set; }

        private void Start()
        {
            Singleton<BelviniaManager>.Instance.GetAdsPlayerTypesSettings(settings =>
            {
                playerTypeConfigurations = settings.Select(s => new AdsPlayerTypeConfiguration(s)).OrderBy(c => c.configurationName).ToList();
                Singleton<BelviniaManager>.Instance.GetAdsRewardsSettings(rewards =>
                {
                    rewardsConfigurations = rewards.Select(s => new AdsRewardsConfiguration(s)).ToList();
                    RefreshPlayerConfiguration();
                }, ex => Debug.LogError("[AdsManager] Can't get the ads rewards settings: " + ex.Message));
            }, ex => Debug.LogError("[AdsManager] Can't get the ads player types settings: " + ex.Message));
        }

        public void RefreshPlayerConfiguration()
        {
            playerConfiguration = FindPlayerConfiguration(0f);
            rewardsConfiguration = null;

            if (playerConfiguration != null)
            {
                string typeName = playerConfiguration.configurationName.Substring(playerConfiguration.configurationName.IndexOf(PLAYER_TYPES_SETTINGS_NAME) + PLAYER_TYPES_SETTINGS_NAME.Length);
                rewardsConfiguration = rewardsConfigurations.Find(r => r.configurationName.EndsWith(REWARDS_SETTINGS_NAME + typeName));
            }
        }

        // The player type the player would have after spending additionalIAPValue more on IAPs
        private AdsPlayerTypeConfiguration FindPlayerConfiguration(float additionalIAPValue)
        {
            PlayerProfile profile = Singleton<PlayerProfile>.Instance;
            PlayerStateData stateData = profile.PlayerStateData;

            return playerTypeConfigurations.Find(c =>
            {
                float spent = GetMoneySpentOnIAPs(stateData, c.condition_PeriodOfIAPsActivity) + additionalIAPValue;
                return profile.GetActiveDaysOfPlaying() >= c.condition_ActiveDaysPlayed
                    && spent >= c.condition_PurchasedIAPsValue.x && spent <= c.condition_PurchasedIAPsValue.y
                    && stateData.LastPlayedCompetitionId >= c.condition_StartedCompetitionID;
            });
        }

        // The value of the IAPs bought in the last periodInDays days (all of them for 0)
        private static float GetMoneySpentOnIAPs(PlayerStateData stateData, int periodInDays)
        {
            if (periodInDays <= 0 || stateData.IAPsHistory == null)
            {
                return Mathf.Abs(stateData.totalMoneySpentOnIAPs);
            }

            DateTime since = ServerTime.Now - TimeSpan.FromDays(periodInDays);
            float spent = 0f;
            foreach (string entry in stateData.IAPsHistory)
            {
                string[] prizeAndTicks = entry.Split('*');
                if (new DateTime(long.Parse(prizeAndTicks[1])) >= since)
                {
                    spent += Mathf.Abs(Helpers.StringToFloat(prizeAndTicks[0]));
                }
            }
            return spent;
        }

        // Whether buying the package takes the player to a player type without interstitials
        public bool NoAdsAfterIAP(IAPPackage package)
        {
            AdsPlayerTypeConfiguration afterPurchase = FindPlayerConfiguration(Convert.ToSingle(package.Properties["Proposed_Prize"]));
            return afterPurchase != null && afterPurchase.spanBetweenAdsAfterDefaultStages <= 0 && afterPurchase.spanBetweenAdsAfterShortStages <= 0;
        }

        // Counts a finished stage towards the next interstitial and the next rewarded ads
        public void IncreaseGameplaysSinceLastReward(bool shortStage, bool updateProfile)
        {
            PlayerProfile profile = Singleton<PlayerProfile>.Instance;

            if (shortStage)
            {
                profile.SetShortStagesSinceAd(profile.GetShortStagesSinceAd() + 1, false);
            }
            else
            {
                profile.SetDefaultStagesSinceAd(profile.GetDefaultStagesSinceAd() + 1, false);
            }
            profile.SetGameplaysSinceLastReward(profile.GetGameplaysSinceLastReward() + 1, false);
            profile.SetGameplaysSinceLastRefill(profile.GetGameplaysSinceLastRefill() + 1, false);
            profile.SetGameplaysSinceLastSpeedup(profile.GetGameplaysSinceLastSpeedup() + 1, updateProfile);
        }

        // Coming back from a stage: shows an interstitial when one is due (head to head and daily challenge stages are short)
        public void CheckIfInterstitialIsNeeded(FENVALINScreenManager.ScreenToRedirectType fromScreen)
        {
            if (playerConfiguration == null)
            {
                return;
            }

            PlayerProfile profile = Singleton<PlayerProfile>.Instance;
            bool shortStage = fromScreen == FENVALINScreenManager.ScreenToRedirectType.HEAD_TO_HEAD
                || fromScreen == FENVALINScreenManager.ScreenToRedirectType.DAILY_CHALLENGE;
            int span = shortStage ? playerConfiguration.spanBetweenAdsAfterShortStages : playerConfiguration.spanBetweenAdsAfterDefaultStages;
            int stagesSinceAd = shortStage ? profile.GetShortStagesSinceAd() : profile.GetDefaultStagesSinceAd();

            if (span > 0 && stagesSinceAd >= span && IsInterstitialReady())
            {
                StandInAdNetwork.ShowInterstitial(() =>
                {
                    profile.SetShortStagesSinceAd(0, false);
                    profile.SetDefaultStagesSinceAd(0);
                });
            }
        }

        public bool CheckIfRewardedAdsAvailable(TypeOfRewardedAdvertisement type)
        {
            return StandInAdNetwork.RewardedAdReady;
        }

        private bool IsInterstitialReady()
        {
            return StandInAdNetwork.InterstitialReady;
        }

        public bool ConditionsForRewardFulfilled(TypeOfRewardedAdvertisement type)
        {
            if (playerConfiguration == null || rewardsConfiguration == null)
            {
                return false;
            }

            PlayerProfile profile = Singleton<PlayerProfile>.Instance;
            switch (type)
            {
                case TypeOfRewardedAdvertisement.INCREASE_REWARD:
                    return playerConfiguration.increaseRewardMultiplier > 0 && profile.GetGameplaysSinceLastReward() >= profile.GetRequiredGameplaysToReward();
                case TypeOfRewardedAdvertisement.STAMINA_REFILL:
                    return playerConfiguration.staminaRefillMultiplier > 0 && profile.GetGameplaysSinceLastRefill() >= profile.GetRequiredGameplaysToRefill();
                default:
                    return playerConfiguration.speedupsUpgradeMultiplier > 0 && profile.GetGameplaysSinceLastSpeedup() >= profile.GetRequiredGameplaysToSpeedup();
            }
        }

        // Shows a rewarded ad when one is ready
        public void ShowRewardedAdvertisement(TypeOfRewardedAdvertisement type, Action onWatched, int placement = 0)
        {
            if (!CheckIfRewardedAdsAvailable(type))
            {
                return;
            }

            StandInAdNetwork.ShowRewardedAd(() => OnRewardedAdvertisementWatched(type, onWatched));
        }

        // Draws the gameplays needed before the next rewarded ad of the type (the configured range times the player
        // type's multiplier) and calls onWatched
        private void OnRewardedAdvertisementWatched(TypeOfRewardedAdvertisement type, Action onWatched)
        {
            PlayerProfile profile = Singleton<PlayerProfile>.Instance;
            switch (type)
            {
                case TypeOfRewardedAdvertisement.INCREASE_REWARD:
                    profile.SetGameplaysSinceLastReward(0, false);
                    profile.SetRequiredGameplaysToReward(playerConfiguration.increaseRewardMultiplier * UnityEngine.Random.Range(rewardsConfiguration.minAmountOfGameplaysBetweenRewards, rewardsConfiguration.maxAmountOfGameplaysBetweenRewards + 1));
                    break;
                case TypeOfRewardedAdvertisement.STAMINA_REFILL:
                    profile.SetGameplaysSinceLastRefill(0, false);
                    profile.SetRequiredGameplaysToRefill(playerConfiguration.staminaRefillMultiplier * UnityEngine.Random.Range(rewardsConfiguration.minAmountOfGameplaysBetweenRefill, rewardsConfiguration.maxAmountOfGameplaysBetweenRefill + 1));
                    break;
                default:
                    profile.SetGameplaysSinceLastSpeedup(0, false);
                    profile.SetRequiredGameplaysToSpeedup(playerConfiguration.speedupsUpgradeMultiplier * UnityEngine.Random.Range(rewardsConfiguration.minAmountOfGameplaysBetweenSpeedups, rewardsConfiguration.maxAmountOfGameplaysBetweenSpeedups + 1));
                    break;
            }

            if (onWatched != null)
            {
                onWatched();
            }
        }
    }
}
