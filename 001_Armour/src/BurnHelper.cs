using System.Text;

namespace Armour
{
    /// <summary>
    /// Provides helper methods for working with message and conversation burn timestamps.
    /// </summary>
    public static class BurnHelper
    {
        #region Helpers

        /// <summary>
        /// The number of seconds in a day.
        /// </summary>
        public const int DayInSeconds = 86400;

        /// <summary>
        /// The number of seconds in an hour.
        /// </summary>
        public const int HourInSeconds = 3600;

        /// <summary>
        /// The number of seconds in a minute.
        /// </summary>
        public const int MinuteInSeconds = 60;

        /// <summary>
        /// Parses a number of seconds into days, hours, and minutes.
        /// </summary>
        /// <param name="timestamp">The number of seconds to parse.</param>
        /// <returns>A tuple containing the days, hours, and minutes represented by the seconds.</returns>
        public static (int days, int hours, int minutes) ParseTimestamp(int timestamp)
        {
            int hours = 0;
            int minutes = 0;

            // Get remaining time
            int remainder = timestamp;

            // Days
            int days = remainder / DayInSeconds;

            // Get hours
            if (days > 0)
                remainder %= DayInSeconds;
            // Hours are taken from the day remainder, so 90000 seconds gives 1 day and 1 hour
            // rather than 25 hours.
            hours = remainder / HourInSeconds;

            // Get minutes
            if (hours > 0)
                remainder %= HourInSeconds;
            // When hours is zero the remainder is already under an hour, so skipping the modulo
            // leaves minutes correct; 3660 seconds gives 1h and 1m.
            minutes = remainder / MinuteInSeconds;

            // Leftover seconds below a minute are dropped, so 59 seconds parses to all zeros;
            // negative input yields zero or negative parts.
            return (days, hours, minutes);
        }

        /// <summary>
        /// Returns a human-readable string of the exact amount of time represented by a number of seconds.
        /// </summary>
        /// <param name="timestamp">The number of seconds to parse.</param>
        /// <returns>A human-readable string.</returns>
        public static string GetPrettyTimestamp(int timestamp)
        {
            // Zero parts are omitted, so 86460 seconds gives "1d, 1m" and anything under 60
            // seconds gives an empty string.
            var (days, hours, minutes) = ParseTimestamp(timestamp);
            var output = new StringBuilder();

            // Build string
            if (days > 0)
            {
                // Append time
                output.Append(days);
                output.Append("d");
            }
            if (hours > 0)
            {
                // Append comma
                if (output.Length > 0)
                    output.Append(", ");

                // Append time
                output.Append(hours);
                output.Append("h");
            }
            if (minutes > 0)
            {
                // Append comma
                if (output.Length > 0)
                    output.Append(", ");

                // Append time
                output.Append(minutes);
                output.Append("m");
            }

            // Return the time string
            return output.ToString();
        }
        #endregion
    }
}
