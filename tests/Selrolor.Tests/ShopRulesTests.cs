using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    // Daily reward: which day in a row today's reward is; ads: the ad network stand-in has no ad to show.
    public class ShopRulesTests
    {
        [Fact]
        public void TheDailyRewardGoesOnTheDayAfterTheLastClaimStaysOnTheLastDayAndRestartsAfterAMissedDay()
        {
            const int today = 20000, lastDay = 7;
            Assert.Equal(1, DailyRewardsContainer.GetDayInRowToClaim(0, 1, today, lastDay)); // never claimed
            Assert.Equal(4, DailyRewardsContainer.GetDayInRowToClaim(today - 1, 3, today, lastDay));
            Assert.Equal(7, DailyRewardsContainer.GetDayInRowToClaim(today - 1, 7, today, lastDay));
            Assert.Equal(0, DailyRewardsContainer.GetDayInRowToClaim(today, 4, today, lastDay)); // claimed today
            Assert.Equal(1, DailyRewardsContainer.GetDayInRowToClaim(today - 2, 5, today, lastDay)); // a day missed
        }

        [Fact]
        public void WithNoAdToShowTheStaminaModalsRewardedVideoRefillsNothingAndTheModalStaysOpen()
        {
            Engine.Reset();
            var modal = new GameObject("NotEnoughStaminaModal").AddComponent<NotEnoughStaminaModalController>();
            bool refilled = false;
            modal.confirmCallback = () => refilled = true;
            modal.Open();

            modal.OnWatchRewardedVideo();

            Assert.False(refilled);
            Assert.True(modal.IsStillOpen());
        }
    }
}
