/*
 * Extension helpers for DateTimeOffset: one rounds the ticks down to a multiple of a resolution
 * and keeps the offset, and one converts a nullable value to UTC while passing null through.
 */
using System;

namespace Unit.Common.Tools
{
    public static class DateTimeOffsetExtension
    {
        public static DateTimeOffset Truncate( this DateTimeOffset date, long resolution)
        {
            // Subtracting the remainder rounds the tick count down. For example, 12,345 ticks at
            // resolution 10,000 become 10,000. A resolution of 0 throws DivideByZeroException.
            return new DateTimeOffset( date.Ticks - date.Ticks % resolution, date.Offset);
        }

        /// <summary>
        /// 10,000 ticks are one millisecond, so this drops everything below whole milliseconds.
        /// </summary>
        public static DateTimeOffset TruncateMicroseconds(this DateTimeOffset date)
        {
            return date.Truncate( 10000);
        }

        public static DateTimeOffset? ToUniversalTime(this DateTimeOffset? date)
        {
            if (date == null)
            {
                return null;
            }
            return date.Value.ToUniversalTime();
        }
    }
}
