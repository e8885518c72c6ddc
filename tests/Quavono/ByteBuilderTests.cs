/*
 * Writes mixed values with ByteBuilder and reads them back, partly by hand and partly with
 * ByteReader. It checks the byte layout, the length prefix and the errors at the end of the data.
 */
using System;
using System.IO;
using Quavono.Framework;
using Xunit;

namespace Tests.Quavono
{
    public class ByteBuilderTests
    {
        [Fact]
        public void RoundTripWithLengthPrefix()
        {
            Guid id = Guid.NewGuid();
            ByteBuilder bb = new ByteBuilder();
            bb.Append((short)0x0102);
            bb.Append(id);
            bb.Append((byte)7);
            bb.Append(-123456);
            bb.Append(long.MaxValue - 5);
            bb.Append("héllo");
            bb.AppendRaw(new byte[] { 1, 2 });
            // ToArray(true) adds a 4-byte length prefix that counts only the payload, so the
            // payload starts at offset 4.
            byte[] data = bb.ToArray(true);

            Assert.Equal(data.Length - 4, BitConverter.ToInt32(data, 0));
            Assert.Equal(data.Length - 4, bb.ToArray().Length);

            // The bytes 2, 1 for 0x0102 show that the short is stored low byte first.
            Assert.Equal(new byte[] { 2, 1 }, new[] { data[4], data[5] });
            byte[] guid = new byte[16];
            Array.Copy(data, 6, guid, 0, 16);
            Assert.Equal(id, new Guid(guid));

            // Offset 22 skips the 4-byte prefix, the 2-byte short and the 16-byte Guid, which were
            // already checked by hand.
            ByteReader reader = new ByteReader(data, 22);
            Assert.Equal(7, reader.ReadByte());
            Assert.Equal(-123456, reader.ReadInt32());
            Assert.Equal(long.MaxValue - 5, reader.ReadInt64());
            Assert.Equal("héllo", reader.ReadString());
            Assert.Equal(1, reader.ReadByte());
            Assert.Equal(2, reader.ReadByte());
            Assert.False(reader.HasMoreData);
            Assert.Throws<EndOfStreamException>(() => reader.ReadByte());
        }

        [Fact]
        public void ReadingPastTheEndThrows()
        {
            Assert.Throws<EndOfStreamException>(() => new ByteReader(new byte[] { 1, 2, 3 }).ReadInt32());
            // A buffer holding only the number 10 must make ReadString throw rather than return a
            // shorter string.
            Assert.Throws<EndOfStreamException>(() => new ByteReader(BitConverter.GetBytes(10)).ReadString());
        }
    }
}
