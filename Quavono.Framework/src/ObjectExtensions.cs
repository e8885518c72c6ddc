/*
 * Converts an object to T with Convert.ChangeType, except for three targets handled first: bool
 * and Guid from strings, and CastableString from any value.
 */
using System;

namespace Quavono.Framework
{
    public static class ObjectExtensions
    {
        public static bool TryParseSpecialCases<T>(object value, out T result, IFormatProvider provider)
        {
            if (typeof(T) == typeof(bool) && value is string)
            {
                // Only "true" compared with EqualsIC, or exactly "1", gives true; any other
                // string, such as "yes" or "0", gives false.
                result = (T)(object)(((string)value).EqualsIC("true") || ((string)value) == "1");
                return true;
            }
            else if (typeof(T) == typeof(Guid) && value is string)
            {
                // The Guid constructor throws FormatException for a string that is not a GUID.
                result = (T)(object)new Guid((string)value);
                return true;
            }
            else if (typeof(T) == typeof(CastableString))
            {
                result = (T)(object)new CastableString(value, provider);
                return true;
            }

            result = default(T);
            return false;
        }


        public static T To<T>(this object value)
        {
            T result;

            // This overload passes a null provider, so Convert.ChangeType uses the current
            // culture.
            if (TryParseSpecialCases<T>(value, out result, null))
                return result;
            else
                return (T)Convert.ChangeType(value, typeof(T));
        }

        public static T To<T>(this object value, IFormatProvider provider)
        {
            T result;

            if (TryParseSpecialCases<T>(value, out result, provider))
                return result;
            else
                return (T)Convert.ChangeType(value, typeof(T), provider);
        }
    }
}
