/*
 * Decodes a byte array front to back. Each read asks Take for its start position, and Take moves
 * FOffset past the bytes. A reader can start at an offset inside a larger array.
 */
using System;
using System.IO;
using System.Text;

namespace Quavono.Framework
{
    /// <summary>
    /// Reads the values a ByteBuilder wrote, in the same order; reading past the end throws.
    /// </summary>
    public class ByteReader
    {
        private byte[] FData;
        private int FOffset;

        public ByteReader(byte[] data) : this(data, 0)
        {
        }

        public ByteReader(byte[] data, int offset)
        {
            FData = data;
            FOffset = offset;
        }

        public bool HasMoreData
        {
            // Only says that one byte remains, not that there is enough for the next value.
            get { return FOffset < FData.Length; }
        }

        private int Take(int count)
        {
            // Rejects negative counts, such as a bad string length, and compares the remaining
            // bytes, so the check cannot overflow. For example, with 10 bytes and an offset of 8,
            // ReadInt32 throws.
            if (count < 0 || FData.Length - FOffset < count)
                throw new EndOfStreamException("Read of " + count + " bytes at " + FOffset + " past the end (" + FData.Length + ")");
            int offset = FOffset;
            FOffset += count;
            return offset;
        }

        public byte ReadByte()
        {
            return FData[Take(1)];
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(FData, Take(4));
        }

        public long ReadInt64()
        {
            return BitConverter.ToInt64(FData, Take(8));
        }

        public string ReadString()
        {
            int length = ReadInt32();
            return Encoding.UTF8.GetString(FData, Take(length), length);
        }
    }
}
