/*
 * Computes the standard reflected CRC-32 with polynomial 0xEDB88320, either of bytes or of a
 * string's UTF-8 encoding, using a 256-entry table that the static constructor builds once.
 */
using System;
using System.Text;

namespace Quavono.Framework.Utilities
{
    public static class CRC32
    {
        private static UInt32[] CRC32Table;

        static CRC32()
        {
            CRC32Table = new UInt32[256];

            for (UInt32 i = 0; i < 256; i++)
            {
                UInt32 s = i;

                for (UInt32 j = 8; j > 0; j--)
                {
                    if ((s & 1) == 1)
                        s = (s >> 1) ^ 0xEDB88320;
                    else
                        s >>= 1;
                }

                CRC32Table[i] = s;
            }
        }

        public static UInt32 GetCrc32(string input)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);
            return GetCrc32(data);
        }

        public static UInt32 GetCrc32(byte[] data)
        {
            // Starts from all ones and inverts at the end; for empty input the loop does not run,
            // so the result is ~0xFFFFFFFF = 0.
            UInt32 crc = 0xffffffff;

            for (int i = 0; i < data.Length; i++)
            {
                crc = (crc >> 8) ^ (CRC32Table[((data[i]) ^ crc) & 0xff]);
            }

            return ~crc;
        }
    }
}
