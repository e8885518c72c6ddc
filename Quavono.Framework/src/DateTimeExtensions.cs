/*
 * Converts a UTC time to Central European time, looking up the zone by its Windows id and falling
 * back to its IANA id.
 */
using System;

namespace Quavono.Framework
{
    public static class DateTimeExtensions
    {
        public static DateTime ConvertUtcToCET(this DateTime date)
        {
            TimeZoneInfo cet;
            try
            {
                cet = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                // Linux knows the zone by its IANA id only
                cet = TimeZoneInfo.FindSystemTimeZoneById("Europe/Warsaw");
            }
            // The source zone is UTC, so the input must have Utc or Unspecified kind.
            return TimeZoneInfo.ConvertTime(
                date,
                TimeZoneInfo.Utc,
                cet);
        }        
    }
}
