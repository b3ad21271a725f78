using System;

namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// Keeps the player's spin tokens and the count of spins done today.
    /// </summary>
    public interface ISpinTokenHandler
    {
        int GetNumberOfSpinTokens();
        void ConsumeSpinTokens(int consumedTokens, Action onSaveSuccess, Action onSaveFailure);
        int GetNumberOfSpinsPerformedToday();
        void SetNumberOfSpinsPerformedToday(int numberOfSpins, Action onFinished);
    }
}
