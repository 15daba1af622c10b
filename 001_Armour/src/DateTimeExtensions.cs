/*
 * Rounds a DateTimeOffset down to a whole multiple of the span; a zero span returns it unchanged.
 */
using System;

namespace Armour
{
    public static class DateTimeExtensions
    {
        public static DateTimeOffset Truncate(this DateTimeOffset dateTime, TimeSpan timeSpan)
        {
            return timeSpan == TimeSpan.Zero ? dateTime : dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }
    }
}
