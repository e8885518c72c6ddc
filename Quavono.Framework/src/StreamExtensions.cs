/*
 * Stream helpers for reading an exact byte count, reading until the end, and writing a whole
 * buffer.
 */
using System.IO;

namespace Quavono.Framework
{
    public static class StreamExtensions
    {
        public static byte[] ReadExact(this Stream stream, int length)
        {
            byte[] OBuffer = new byte[length];
            int OReadLen = 0;
            // Read may return fewer bytes than asked, so the method loops; for length 10, reads of
            // 4 and then 6 finish, while 4 and then 0 throws saying the stream ended after 4.
            while (OReadLen < OBuffer.Length)
            {
                int OCurrentRead = stream.Read(OBuffer, OReadLen, OBuffer.Length - OReadLen);
                if (OCurrentRead == 0)
                {
                    throw new System.IO.IOException("Unexpected end of stream trying to read " + length + " bytes"
                        + " stream ended after " + OReadLen);
                }
                OReadLen += OCurrentRead;
            }
            return OBuffer;
        }

        public static byte[] ReadAllBytes(this Stream stream)
        {
            // Reads Length bytes from the current position, so the stream must support Length, and
            // if fewer bytes remain, ReadExact throws.
            return stream.ReadExact((int)stream.Length);
        }

        /// <summary>
        /// Needs no Length: it copies 25600-byte chunks into memory until Read returns 0.
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream)
        {
            using (MemoryStream OMem = new MemoryStream())
            {
                byte[] OBuffer = new byte[25600];
                while (true)
                {
                    int ORead = stream.Read(OBuffer, 0, OBuffer.Length);
                    if (ORead == 0)
                    {
                        return OMem.ToArray();
                    }
                    OMem.Write(OBuffer, 0, ORead);
                }
            }
        }

        public static void WriteAll(this Stream stream, byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
