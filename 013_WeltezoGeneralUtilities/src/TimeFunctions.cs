using System;
using System.Globalization;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// Puts a time into words against a reference time, as the show lists and the device views
    /// show when something was saved or last heard from.
    /// </summary>
    public static class TimeFunctions
    {
        /// <summary>
        /// "Today 14:05" or "Yesterday 14:05" when the time falls on the reference day or the day
        /// before, else the date and the time. includeSeconds adds the seconds to the time of day.
        /// </summary>
        public static string GetNaturalLanguageModifiedTime(this DateTime time, DateTime referenceTime, bool includeSeconds = false)
        {
            string clock = time.ToString(includeSeconds ? "T" : "t", CultureInfo.CurrentCulture);
            int days = (referenceTime.Date - time.Date).Days;

            if (days == 0)
                return "Today " + clock;
            if (days == 1)
                return "Yesterday " + clock;
            return time.ToString("d", CultureInfo.CurrentCulture) + " " + clock;
        }
    }
}
