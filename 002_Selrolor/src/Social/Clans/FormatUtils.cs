/*
 * Turns a future DateTime into a localized countdown with a single unit: minutes under an hour,
 * hours under a day, otherwise days, each value truncated toward zero by the int cast.
 */
using System;

using Zenject;

namespace Selrolor.Social.Clans
{
    public static class FormatUtils
    {
        /// <summary>
        /// Measures against local DateTime.Now. Example: 90 minutes ahead gives TotalHours 1.5, so
        /// the result is 1 plus the hour unit. A time already past gives a negative minute count.
        /// </summary>
        public static string GetRemainingTime(DateTime time, ILocalizationService LocalizationService)
        {
            TimeSpan remainingTime = time.Subtract(DateTime.Now);
            if (remainingTime.TotalHours < 1) {
                return String.Format("{0} {1}", (int)remainingTime.TotalMinutes, LocalizationService.GetTranslationByKey((int)LocKey.Clan_CreationMinuteUnit));
            }
            else if (remainingTime.TotalDays < 1)
            {
                return String.Format("{0} {1}", (int)remainingTime.TotalHours, LocalizationService.GetTranslationByKey((int)LocKey.Clan_CreationHourUnit));
            }
            else
            {
                return String.Format("{0} {1}", (int)remainingTime.TotalDays, LocalizationService.GetTranslationByKey((int)LocKey.Clan_CreationDayUnit));
            }
        }
    }
}
