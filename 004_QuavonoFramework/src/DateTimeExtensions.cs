using System;

namespace Quavono.Framework
{
    public static class DateTimeExtensions
    {
        public static DateTime ConvertUtcToCET(this DateTime date)
        {
            return TimeZoneInfo.ConvertTime(
                date,
                TimeZoneInfo.Utc,
                TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time"));
        }        
    }
}
