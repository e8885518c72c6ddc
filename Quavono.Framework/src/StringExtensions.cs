/*
 * String helpers: an ordinal equality check that ignores case and a decoder from hex text to
 * bytes.
 */
using System;

namespace Quavono.Framework
{
    public static class StringExtensions
    {
        public static bool EqualsIC(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The inverse of ByteArrayExtensions.ToHexString: two hex digits per byte.
        /// </summary>
        public static byte[] ToBytesFromHex(this string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("Odd number of hex digits: " + hex.Length);
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return result;
        }
    }
}
