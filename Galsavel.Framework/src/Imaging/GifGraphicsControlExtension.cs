/*
 * Holds a GIF graphics control extension: a 4-byte body of packed flags, frame delay and
 * transparent color index. The reader validates the size and takes the body plus its terminator.
 * Write emits the base header, the body and a terminator byte, and the properties pack and unpack
 * bits of the flags byte.
 */
using System.IO;
using Galsavel.Framework.BitOps;
using System;

namespace Galsavel.Framework.Imaging
{
    public class GifGraphicsControlExtension : GifExtension
    {
        /// <summary>
        /// Bits 2 to 4 of the flags byte hold the disposal method.
        /// </summary>
        const byte disposalMethodMask = 0x1C;

        byte flags;
        byte transparentColor;
        GifUShort delay = new GifUShort();

        public GifGraphicsControlExtension()
            : base(GifExtensionType.Graphics)
        {
            // Four body bytes: flags, two delay bytes and the transparent index.
            this.size = 4;
        }

        public GifGraphicsControlExtension(BinaryReader reader)
            : this()
        {
            var actualSize = reader.ReadByte();
            if (this.size != actualSize)
            {
                throw new FormatException(
                                          string.Format(
                                                        "Graphics control extension size didn't match, was {0}, expected {1}.",
                                                        actualSize,
                                                        this.size));
            }

            this.flags = reader.ReadByte();
            this.delay = new GifUShort(reader.ReadBytes(2));
            this.transparentColor = reader.ReadByte();
            // Block terminator, read only to move past it.
            reader.ReadByte();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(this.flags);
            writer.Write(this.delay.GetBytes());
            writer.Write(this.transparentColor);
            writer.Write(this.terminator);
        }

        public byte TransparentColor
        {
            get
            {
                return this.transparentColor;
            }
            set
            {
                this.transparentColor = value;
            }
        }

        /// <summary>
        /// Delay in hundredths of a second, the unit AnimatedGifFrame computes from a duration.
        /// </summary>
        public UInt16 Delay
        {
            get
            {
                return this.delay.Value;
            }
            set
            {
                this.delay.Value = value;
            }
        }

        public bool Transparency
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifGraphicsControlFlags.TransparentColor);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifGraphicsControlFlags.TransparentColor, value);
            }
        }

        [Obsolete("Recommend default value of zero.")]
        public bool WaitForUserInput
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifGraphicsControlFlags.UserInput);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifGraphicsControlFlags.UserInput, value);
            }
        }

        public GifDisposalMethod DisposalMethod
        {
            get
            {
                // Example: flags 0x09 masks to 0x08, and shifting right by 2 gives method 2.
                var maskedMethod = (byte)(this.flags & disposalMethodMask);
                return (GifDisposalMethod)(maskedMethod >> 2);
            }
            set
            {
                // DontCare has no encoding in the flags, so it is refused; AnimatedGifFrame avoids
                // passing it here.
                if (value == GifDisposalMethod.DontCare)
                {
                    throw new ArgumentException(
                                                string.Format(
                                                              "{0}.{1} is not part of the GIF specification.",
                                                              value.GetType().ToString(),
                                                              value.ToString()));
                }

                // Method 3 shifts to 0x0C. The mask drops any bits a value above 7 would set, so 8
                // becomes 0x20 & 0x1C = 0.
                var methodShifted = (byte)((byte)value << 2);
                var methodMasked = (byte)(methodShifted & disposalMethodMask);

                // The old disposal bits are cleared first so they do not combine with the new
                // ones.
                Bits.Unset(ref this.flags, disposalMethodMask);
                Bits.Set(ref this.flags, methodMasked);
            }
        }
    }
}
