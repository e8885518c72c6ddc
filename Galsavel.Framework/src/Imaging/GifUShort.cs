/*
 * Stores a 16-bit GIF field as its two bytes in stream order, Low then High, and converts to and
 * from ushort through BitConverter. Because it is a struct, holders keep it in fields, so
 * assigning Value updates the holder's own copy in place.
 */
using System;
using System.Linq;

namespace Galsavel.Framework.Imaging
{
    public struct GifUShort
    {
        public byte Low;
        public byte High;

        /// <summary>
        /// Takes the first two bytes; an array with fewer than two elements throws
        /// IndexOutOfRangeException.
        /// </summary>
        public GifUShort(byte[] bytes)
        {
            Low = bytes[0];
            High = bytes[1];
        }

        public GifUShort(ushort value)
        {
            // The fields are set before Value is assigned because a struct constructor must assign
            // all its fields before it uses a property.
            High = 0;
            Low = 0;

            Value = value;
        }

        public byte[] GetBytes()
        {
            return new[] { Low, High };
        }

        public ushort Value
        {
            get
            {
                var arr = new[] { Low, High };
                arr.Reverse();
                return BitConverter.ToUInt16(arr, 0);
            }
            set
            {
                var arr = BitConverter.GetBytes(value);
                arr.Reverse();
                Low = arr[0];
                High = arr[1];
            }
        }
    }
}
