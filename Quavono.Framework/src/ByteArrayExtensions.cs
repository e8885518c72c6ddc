/*
 * Helpers that format byte arrays as lowercase hex or Base64 text and compare two arrays element
 * by element.
 */
using System;
using System.Linq;
using System.Text;

namespace Quavono.Framework
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Two lowercase hex digits per byte with no separator, so {0x0A, 0xFF} gives "0aff" and an
        /// empty array gives an empty string.
        /// </summary>
        public static string ToHexString(this byte[] ary)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ary.Length; i++)
            {
                sb.Append(ary[i].ToString("x2"));
            }
            return sb.ToString();
        }

        public static string ToBase64String(this byte[] ary)
        {
            return Convert.ToBase64String(ary);
        }

        /// <summary>
        /// The same digits with a space after every byte, including the last one, so {0x0A, 0xFF}
        /// gives "0a ff ".
        /// </summary>
        public static string ToHexReadableString(this byte[] ary)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ary.Length; i++)
            {
                sb.Append(ary[i].ToString("x2"));
                sb.Append(' ');
            }
            return sb.ToString();
        }

        public static bool DataEquals(this byte[] ary, byte[] cmp)
        {
            // The length check comes first, which keeps the loop from indexing past the end of
            // cmp; two empty arrays compare as equal.
            if (ary.Length != cmp.Length) return false;
            for (int i = 0; i < ary.Length; i++)
                if (ary[i] != cmp[i])
                    return false;

            return true;
        }
    }
}
