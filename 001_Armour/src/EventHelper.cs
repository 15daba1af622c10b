/*
 * Writes messages to the Windows Application event log under the source "Application Error", with
 * event ID 100 and category 1, as information or error entries.
 */
using System.Diagnostics;

namespace Armour
{
    public static class EventHelper
    {
        public static void WriteInformation(string message)
        {
            // Null or empty messages are skipped.
            if (!string.IsNullOrEmpty(message))
            {
                // Any exception from opening or writing the log is swallowed, so logging never
                // throws to the caller.
                try
                {
                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Application Error";
                        log.WriteEntry(message, EventLogEntryType.Information, 100, 1);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Same as WriteInformation, but writes an Error entry.
        /// </summary>
        public static void WriteError(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Application Error";
                        log.WriteEntry(message, EventLogEntryType.Error, 100, 1);
                    }
                }
                catch
                {

                }
            }
        }
    }
}
