using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// The wheel's logic: the n-th spin of a day uses the n-th configuration (the last one after that), costs its
    /// price in tokens and draws one of its rewards by probability; the reward is kept by the reward keeper
    /// until it is claimed, and the wheel turns to it.
    /// </summary>
    public class WheelOfFortune : MonoBehaviour, IWheelOfFortune
    {
        [SerializeField] private float rotationDuration = 5f;
        [SerializeField] private int fullTurns = 5;

        private List<WoFConfiguration> configurations;
        private ISpinTokenHandler tokenHandler;
        private IDateProvider dateProvider;
        private IRewardKeeper rewardKeeper;
        private ISpinEventsHandler spinEventsHandler;

        private WoFConfiguration lastConfiguration;
        private WoFReward wonReward;
        private bool spinInProgress;
        private bool rotationStarted;
        private float rotationTime;
        private float startRotation;
        private float targetRotation;
        private float currentRotation;

        public void Init(List<WoFConfiguration> configurations, ISpinTokenHandler tokenHandler, IDateProvider dateProvider, IRewardKeeper rewardKeeper, ISpinEventsHandler spinEventsHandler)
        {
            this.configurations = configurations;
            this.tokenHandler = tokenHandler;
            this.dateProvider = dateProvider;
            this.rewardKeeper = rewardKeeper;
            this.spinEventsHandler = spinEventsHandler;
        }

        private void Update()
        {
            if (!rotationStarted)
            {
                return;
            }

            rotationTime += Time.deltaTime;
            float progress = GetRotationProgress();
            float eased = 1f - (1f - progress) * (1f - progress) * (1f - progress);
            currentRotation = startRotation + (targetRotation - startRotation) * eased;

            if (progress >= 1f)
            {
                rotationStarted = false;
                currentRotation = targetRotation % 360f;
                spinEventsHandler.OnSpinFinished();
            }
        }

        private int GetSpinsPerformedToday()
        {
            bool lastSpinToday = dateProvider.GetDateOfLastSpinUTC().Date == dateProvider.GetCurrentDateUTC().Date;
            return lastSpinToday ? tokenHandler.GetNumberOfSpinsPerformedToday() : 0;
        }

        public WoFConfiguration GetCurrentConfiguration()
        {
            if (configurations == null || configurations.Count == 0)
            {
                return null;
            }

            return configurations[Mathf.Min(GetSpinsPerformedToday(), configurations.Count - 1)];
        }

        public WoFConfiguration GetLastConfiguration()
        {
            return lastConfiguration ?? GetCurrentConfiguration();
        }

        public WoFReward GetWonReward()
        {
            return wonReward;
        }

        public bool CanSpinTheWheel()
        {
            WoFConfiguration configuration = GetCurrentConfiguration();
            return configuration != null && !spinInProgress && !rotationStarted && wonReward == null
                && configuration.PriceInTokens <= tokenHandler.GetNumberOfSpinTokens();
        }

        public void SpinTheWheel()
        {
            if (!CanSpinTheWheel())
            {
                spinEventsHandler.OnSpinFailure();
                return;
            }

            spinInProgress = true;
            WoFConfiguration configuration = GetCurrentConfiguration();
            int spinsToday = GetSpinsPerformedToday();
            WoFReward reward = DrawReward(configuration);

            // the tokens are spent once consumed: the spin goes on even if the pending reward's save fails (the profile sends it again)
            System.Action onRewardKept = () =>
            {
                tokenHandler.SetNumberOfSpinsPerformedToday(spinsToday + 1, () =>
                {
                    dateProvider.SetDateOfLastSpinUTC(dateProvider.GetCurrentDateUTC(), () =>
                    {
                        spinInProgress = false;
                        lastConfiguration = configuration;
                        wonReward = reward;
                        StartRotation(configuration, reward);
                        spinEventsHandler.OnSpinStarted();
                    });
                });
            };
            tokenHandler.ConsumeSpinTokens(configuration.PriceInTokens, () =>
            {
                rewardKeeper.SavePendingReward(reward, configuration, onRewardKept, onRewardKept);
            }, OnSpinFailed);
        }

        private void OnSpinFailed()
        {
            spinInProgress = false;
            spinEventsHandler.OnSpinFailure();
        }

        private WoFReward DrawReward(WoFConfiguration configuration)
        {
            float total = 0f;
            for (int i = 0; i < configuration.RewardsList.Count; i++)
            {
                total += configuration.RewardsList[i].Probability;
            }

            float draw = Random.Range(0f, total);
            for (int i = 0; i < configuration.RewardsList.Count; i++)
            {
                draw -= configuration.RewardsList[i].Probability;
                if (draw < 0f)
                {
                    return configuration.RewardsList[i];
                }
            }

            return configuration.RewardsList[configuration.RewardsList.Count - 1];
        }

        private float GetRewardAngle(WoFConfiguration configuration, WoFReward reward)
        {
            int index = configuration.RewardsList.FindIndex(r => r.Order == reward.Order);
            float rewardAngle = 360f / configuration.RewardsList.Count;
            return (360f - Mathf.Max(0, index) * rewardAngle) % 360f;
        }

        private void StartRotation(WoFConfiguration configuration, WoFReward reward)
        {
            startRotation = currentRotation % 360f;
            targetRotation = fullTurns * 360f + GetRewardAngle(configuration, reward);
            rotationTime = 0f;
            rotationStarted = true;
        }

        /// <summary>
        /// Takes back a reward won but not given (the game was left before claiming it); true if there was one.
        /// </summary>
        public bool RestorePendingReward()
        {
            WoFReward reward = rewardKeeper.GetPendingReward();
            if (reward == null)
            {
                return false;
            }

            wonReward = reward;
            lastConfiguration = rewardKeeper.GetPendingConfiguration() ?? GetCurrentConfiguration();
            currentRotation = GetRewardAngle(lastConfiguration, reward);
            return true;
        }

        public void CleanAndRefreshRewards()
        {
            wonReward = null;
        }

        public bool IsRotationStarted()
        {
            return rotationStarted;
        }

        public float GetRotationInDegrees()
        {
            return currentRotation;
        }

        public float GetRotationProgress()
        {
            return rotationDuration > 0f ? Mathf.Clamp01(rotationTime / rotationDuration) : 1f;
        }
    }
}
