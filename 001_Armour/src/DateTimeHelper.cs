using System;

namespace Armour
{
    /// <summary>
    /// Converts message timestamps, which are Unix times in seconds.
    /// </summary>
    public static class DateTimeHelper
    {
        #region Public methods

        /// <summary>
        /// Gets the current time as a timestamp.
        /// </summary>
        /// <returns>The seconds since 1970-01-01 UTC.</returns>
        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Converts a timestamp to the local time.
        /// </summary>
        /// <param name="timestamp">The seconds since 1970-01-01 UTC.</param>
        /// <returns>The local date and time.</returns>
        public static DateTimeOffset ParseTimestamp(long timestamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// Formats a timestamp for display: the short time for today, the short date and time
        /// otherwise.
        /// </summary>
        /// <param name="timestamp">The seconds since 1970-01-01 UTC.</param>
        /// <returns>The formatted time, or an empty string when no timestamp is set (zero or less).</returns>
        public static string GetPrettyTimestamp(long timestamp)
        {
            if (timestamp <= 0)
                return string.Empty;

            var time = ParseTimestamp(timestamp);
            return (time.Date == DateTime.Today) ? time.ToString("t") : time.ToString("g");
        }

        #endregion
    }
}
