/*
 * Formats a TimeSpan or a seconds count as a localized countdown string. It picks one of six
 * format strings from the largest non-zero unit among days, hours and minutes, and from whether
 * seconds precision is forced. The format strings come from LocalizationService and are held in
 * static fields. They are reloaded whenever the current locale differs from the one they were
 * loaded for, so a language switch takes effect on the next call.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    using GameClient;

    public static class TimeUtils
    {
        /// <summary>
        /// Locale the cached format strings were last loaded for; it is compared on every call to
        /// decide whether to reload them.
        /// </summary>
        private static string cachedLocale = string.Empty;
        
        private static string dayshoursformat = string.Empty;
        private static string hoursminutesformat = string.Empty;
        private static string minutessecondsformat = string.Empty;
        private static string secondsformat = string.Empty;
        private static string hoursminutessecondsformat = string.Empty;
        private static string fulltime = string.Empty;

        public static string GetTimeString(TimeSpan timeSpan, bool forceSecondsPrecision = false)
        {
            //Add 1 second temporarily if we're showing a countdown, to mimic a countdown timer that ticks down once per second rather than counting down quickly per millisecond
            if (timeSpan.Milliseconds > 0)
            {
                // Example: 59.4 s becomes 60.4 s, so Minutes is 1 and Seconds is 0 and the
                // minutes-seconds format is used; an exact 59 s has no milliseconds and stays at
                // 59.
                timeSpan = timeSpan.Add(TimeSpan.FromSeconds(1));
            }

            if (cachedLocale != LocalizationService.Current.GetLocale())
            {
                UpdateTimeFormatStrings();
            }
            
            // Each format receives TimeSpan components, so Hours runs 0 to 23 and Minutes and
            // Seconds 0 to 59; the localized strings must place their placeholders to match the
            // argument order passed in each branch.
            if (timeSpan.Days > 0)
            {
                if (forceSecondsPrecision)
                {
                    return string.Format(fulltime, timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                return string.Format(dayshoursformat, timeSpan.Days, timeSpan.Hours);
            }

            if (timeSpan.Hours > 0)
            {
                if (forceSecondsPrecision) 
                {
                    return string.Format(hoursminutessecondsformat, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                return string.Format(hoursminutesformat, timeSpan.Hours, timeSpan.Minutes);
            }

            // Below an hour, seconds are always shown alongside minutes, whatever
            // forceSecondsPrecision says.
            if (timeSpan.Minutes > 0)
            {
                return string.Format(minutessecondsformat, timeSpan.Minutes, timeSpan.Seconds);
            }

            return string.Format(secondsformat, timeSpan.Seconds);
        }

        /// <summary>
        /// Whole seconds carry no milliseconds, so no extra second is added here, and seconds
        /// precision is never forced.
        /// </summary>
        public static string GetTimeString(int seconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
            return GetTimeString(timeSpan, false);
        }

        /// <summary>
        /// cachedLocale is set together with the formats, so later calls skip the reload while the
        /// locale stays the same.
        /// </summary>
        private static void UpdateTimeFormatStrings()
        {
            cachedLocale = LocalizationService.Current.GetLocale();

            //Time format for countdowns
            dayshoursformat = LocalizationService.Current.Get("TIMESTRING_DAYSHOURS");
            hoursminutesformat = LocalizationService.Current.Get("TIMESTRING_HOURSMINUTES");
            minutessecondsformat = LocalizationService.Current.Get("TIMESTRING_MINUTESSECONDS");
            secondsformat = LocalizationService.Current.Get("TIMESTRING_SECONDS");
            hoursminutessecondsformat = LocalizationService.Current.Get("TIMESTRING_HOURSMINUTESSECONDS");
            fulltime = LocalizationService.Current.Get("TIMESTRING_FULLTIME");
        }


    }

}
