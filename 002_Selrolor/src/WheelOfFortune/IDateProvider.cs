using System;

namespace Selrolor.WheelOfFortune
{
    /// <summary>
    /// Gives the current date and keeps the date of the last spin, both in UTC.
    /// </summary>
    public interface IDateProvider
    {
        DateTime GetCurrentDateUTC();
        DateTime GetDateOfLastSpinUTC();
        void SetDateOfLastSpinUTC(DateTime currentTime, Action onFinished);
    }
}
