using System;

namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// Keeps a won reward (and the wheel it was won on) until the player has been given it.
    /// </summary>
    public interface IRewardKeeper
    {
        void SavePendingReward(WoFReward reward, WoFConfiguration configuration, Action onSaveSuccess, Action onSaveFailure);
        WoFReward GetPendingReward();
        WoFConfiguration GetPendingConfiguration();
        void ClearPendingReward(Action onSaveSuccess, Action onSaveFailure);
    }
}
