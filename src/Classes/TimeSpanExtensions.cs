/*
 * Formats a TimeSpan as whole days, then two-digit hours, minutes and seconds.
 */
using System;

namespace MixConfigurator.Classes
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Uptime as "d days hh:mm:ss".
        /// </summary>
        public static string CustomTimeSpan(this TimeSpan ts)
        {
            // TotalDays is truncated, not rounded: 1.9 days gives "1 days 21:36:00".
            return string.Format("{0} days {1:00}:{2:00}:{3:00}", (int)ts.TotalDays, ts.Hours, ts.Minutes, ts.Seconds);
        }
    }
}
