/*
 * Accumulates values in a growable byte array. Each Append turns its value into bytes, and Write
 * copies them after FLength, enlarging the array when they do not fit. ToArray copies out only the
 * used bytes, optionally preceded by their count.
 */
using System;
using System.Text;

namespace Quavono.Framework
{
    /// <summary>
    /// Builds a packet of little-endian values (as BitConverter writes them). Strings are an Int32
    /// byte count followed by UTF-8; ToArray(true) puts the Int32 payload length first.
    /// </summary>
    public class ByteBuilder
    {
        private byte[] FData = new byte[64];
        private int FLength;

        private void Write(byte[] bytes)
        {
            if (FLength + bytes.Length > FData.Length)
            {
                // Grows to the larger of double the size or the exact need: 60 used bytes plus 10
                // grows 64 to 128, while 60 plus 200 grows it to 260.
                byte[] temp = new byte[Math.Max(FData.Length * 2, FLength + bytes.Length)];
                Buffer.BlockCopy(FData, 0, temp, 0, FLength);
                FData = temp;
            }
            Buffer.BlockCopy(bytes, 0, FData, FLength, bytes.Length);
            FLength += bytes.Length;
        }

        public void Append(byte value)
        {
            Write(new byte[] { value });
        }

        public void Append(short value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Append(int value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Append(long value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Append(Guid value)
        {
            // A Guid always adds 16 bytes.
            Write(value.ToByteArray());
        }

        public void Append(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // The prefix counts UTF-8 bytes, not characters, so "é" writes a count of 2. A null
            // string throws in GetBytes.
            Append(bytes.Length);
            Write(bytes);
        }

        public void AppendRaw(byte[] data)
        {
            Write(data);
        }

        public byte[] ToArray()
        {
            return ToArray(false);
        }

        public byte[] ToArray(bool withLength)
        {
            // The prefix holds FLength alone, without its own 4 bytes.
            int prefix = withLength ? 4 : 0;
            byte[] result = new byte[prefix + FLength];
            if (withLength)
                Buffer.BlockCopy(BitConverter.GetBytes(FLength), 0, result, 0, 4);
            Buffer.BlockCopy(FData, 0, result, prefix, FLength);
            return result;
        }
    }
}
