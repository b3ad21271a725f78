/*
 * Implements IDateProvider for the wheel. The current time comes from server time, and the last
 * spin time is kept in the player profile as a string of DateTime ticks.
 */
using Selrolor.WheelOfFortune;
using System;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    public class WoFDateProvider : IDateProvider
    {
        private const string LAST_SPIN_UTC_FIELD_NAME = "wofLastSpinDate";

        public DateTime GetCurrentDateUTC()
        {
            return ServerTime.Now;
        }

        public DateTime GetDateOfLastSpinUTC()
        {
            string lastSpinDateString = PlayerProfile.Instance.GetPropertyAsString(LAST_SPIN_UTC_FIELD_NAME);
            // A missing or empty property gives tick 0, which is DateTime.MinValue. A non-numeric
            // value makes long.Parse throw.
            return new DateTime(!string.IsNullOrEmpty(lastSpinDateString) ? long.Parse(lastSpinDateString) : 0L);
        }

        public void SetDateOfLastSpinUTC(DateTime currentTime, Action onFinished)
        {
            PlayerProfile.Instance.SetProperty(LAST_SPIN_UTC_FIELD_NAME, currentTime.Ticks.ToString());
            onFinished();
        }
    }
}
