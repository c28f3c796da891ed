/*
 * Drops everything below the second from a DateTimeOffset, keeping its date, time and offset.
 */
using System;

namespace LanraVel.Common.Tools
{
    public static class DateTimeExtension
    {
        public static DateTimeOffset TrimMilliseconds(this DateTimeOffset dt)
        {
            return new DateTimeOffset(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0, dt.Offset);
        }
    }
}
