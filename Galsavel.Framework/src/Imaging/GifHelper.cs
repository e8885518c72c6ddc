/*
 * Converts between the 3-bit GIF colour table size field and the number of palette entries, which
 * is 2 to the power of size plus one.
 */
using System;

namespace Galsavel.Framework.Imaging
{
    public static class GifHelper
    {
        public static int EntriesFromColorTableSize(byte size)
        {
            // Size 0 gives 2 entries and size 7 gives 256.
            return (int)Math.Pow(2, (size + 1));
        }

        public static byte ColorTableSizeFromEntries(int entries)
        {
            byte entryByte = (byte)(entries - 1);
            byte maskByte = 0x80; // 10000000
            byte size = 0x00;

            // Finds the highest set bit of entries minus one, from bit 7 down to bit 1: 16 entries
            // gives 15, bit 3, size 3, while 20 entries rounds up to size 4, which means 32
            // entries.
            for (byte b = 7; b > 0; b--)
            {
                if ((entryByte & maskByte) == maskByte)
                {
                    size = b;
                    break;
                }

                maskByte = (byte)(maskByte >> 1);
            }

            return size;
        }
    }
}
