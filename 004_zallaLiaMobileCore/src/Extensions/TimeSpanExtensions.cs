/*
 * Formats a TimeSpan as zero-padded hours, minutes and seconds.
 */
using System;

namespace zallaLia.Mobile.Core.Extensions
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Days are dropped, so 1 day 2 hours prints as 02:00:00.
        /// </summary>
        public static string PrettyFormatHoursMinsSecs(this TimeSpan ts) 
            => $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";
    }
}
