/*
 * Reads and writes a GIF application extension, by default the NETSCAPE2.0 block that carries a
 * repeat count. The reader constructor starts after the introducer and type byte. It checks the
 * size byte, then reads the identifier, the authentication code and one data sub-block. Write
 * emits the same fields after the base header, so a parsed block writes back in the same order.
 */
using Galsavel.Framework.Text;
using System;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class GifApplicationExtension : GifExtension
    {
        /// <summary>
        /// The default lengths of 8 and 3 bytes also decide how many bytes the reader takes for
        /// each field; together they match the size of 11.
        /// </summary>
        byte[] identifier = StringByteArray.ToByteArray("NETSCAPE");
        byte[] authentication = StringByteArray.ToByteArray("2.0");
        GifApplicationBlock appBlock = new GifApplicationBlock();

        public GifApplicationExtension()
            : base(GifExtensionType.Application)
        {
            this.size = 11;
        }

        public GifApplicationExtension(BinaryReader reader)
            : this()
        {
            var actualSize = reader.ReadByte();
            // A size of 0 is accepted and leaves every default in place.
            if (this.size != actualSize && actualSize != 0)
            {
                throw new FormatException(
                                          string.Format(
                                                        "Application extension size didn't match, was {0}, expected {1} or 0.",
                                                        actualSize,
                                                        this.size));
            }

            if (actualSize == 0)
                return;

            this.identifier = reader.ReadBytes(this.identifier.Length);
            this.authentication = reader.ReadBytes(this.authentication.Length);
            // Any application extension whose first sub-block is not 3 bytes long raises
            // FormatException here, and AnimatedGifFrame's constructor passes it on to its caller.
            this.appBlock = new GifApplicationBlock(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.identifier);
            writer.Write(this.authentication);

            appBlock.Write(writer);
        }

        public UInt16 RepeatCount
        {
            get
            {
                return this.appBlock.RepeatCount;
            }
            set
            {
                this.appBlock.RepeatCount = value;
            }
        }

        /// <summary>
        /// The data sub-block: size byte 3, one leading byte, a two-byte repeat count and a zero
        /// terminator.
        /// </summary>
        internal class GifApplicationBlock
        {
            byte size = 3;
            byte unknown = 0x1;
            GifUShort repeatCount = new GifUShort();

            public GifApplicationBlock()
            {
            }

            public GifApplicationBlock(BinaryReader reader)
            {
                var actualSize = reader.ReadByte();
                if (this.size != actualSize)
                {
                    throw new FormatException(
                                              string.Format(
                                                            "Application extension block size didn't match, was {0}, expected {1}.",
                                                            actualSize,
                                                            this.size));
                }
                this.unknown = reader.ReadByte();
                this.repeatCount = new GifUShort(reader.ReadBytes(2));
                reader.ReadByte(); // the block terminator
            }

            public void Write(BinaryWriter writer)
            {
                writer.Write(this.size);
                writer.Write(this.unknown);
                writer.Write(this.repeatCount.GetBytes());
                // Zero-length block that ends the sub-block chain.
                writer.Write((byte)0x0);
            }

            public UInt16 RepeatCount
            {
                get
                {
                    return this.repeatCount.Value;
                }
                set
                {
                    this.repeatCount.Value = value;
                }
            }
        }
    }
}
