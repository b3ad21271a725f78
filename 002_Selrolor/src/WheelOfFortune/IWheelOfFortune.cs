using System.Collections.Generic;

namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// The wheel as its screen drives it: spins paid with tokens, the drawn reward kept until it is claimed.
    /// </summary>
    public interface IWheelOfFortune
    {
        void Init(List<WoFConfiguration> configurations, ISpinTokenHandler tokenHandler, IDateProvider dateProvider, IRewardKeeper rewardKeeper, ISpinEventsHandler spinEventsHandler);
        bool CanSpinTheWheel();
        void SpinTheWheel();
        bool RestorePendingReward();
        void CleanAndRefreshRewards();
        WoFConfiguration GetCurrentConfiguration();
        WoFConfiguration GetLastConfiguration();
        WoFReward GetWonReward();
        bool IsRotationStarted();
        float GetRotationInDegrees();
        float GetRotationProgress();
    }
}
