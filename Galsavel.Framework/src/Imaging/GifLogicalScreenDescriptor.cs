/*
 * Holds the GIF logical screen descriptor that follows the header: canvas width and height, a
 * packed flags byte, a background color index and an aspect ratio. The reader and Write use the
 * same seven-byte order, so a parsed descriptor writes back unchanged. The flag properties extract
 * and replace bit fields within the flags byte by masking and shifting.
 */
using Galsavel.Framework.BitOps;
using System;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class GifLogicalScreenDescriptor
    {
        /// <summary>
        /// Bits 4 to 6 of flags hold the color resolution, and bits 0 to 2 hold the global table
        /// size field.
        /// </summary>
        const byte colorResolutionMask = 0x70;
        const byte colorTableSizeMask = 0x7;

        byte bgColor;
        byte aspectRatio;
        GifUShort canvasWidth = new GifUShort();
        GifUShort canvasHeight = new GifUShort();
        /// <summary>
        /// The default flags give a table size field of 1, since 0x1 &amp; 0x7 = 1.
        /// </summary>
        byte flags = 0x1;

        public GifLogicalScreenDescriptor()
        {
        }

        public GifLogicalScreenDescriptor(BinaryReader reader)
        {
            canvasWidth = new GifUShort(reader.ReadBytes(2));
            canvasHeight = new GifUShort(reader.ReadBytes(2));
            flags = reader.ReadByte();
            bgColor = reader.ReadByte();
            aspectRatio = reader.ReadByte();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(canvasWidth.GetBytes());
            writer.Write(canvasHeight.GetBytes());
            writer.Write(flags);
            writer.Write(bgColor);
            writer.Write(aspectRatio);
        }

        public UInt16 Width
        {
            get
            {
                return this.canvasWidth.Value;
            }
            set
            {
                this.canvasWidth.Value = value;
            }
        }

        public UInt16 Height
        {
            get
            {
                return this.canvasHeight.Value;
            }
            set
            {
                this.canvasHeight.Value = value;
            }
        }

        /// <summary>
        /// AnimatedGifFrame reads a global color table only when this is set.
        /// </summary>
        public bool HasGlobalColorTable
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifScreenFlags.GlobalColorTable);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifScreenFlags.GlobalColorTable, value);
            }
        }

        public bool Sorted
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifScreenFlags.Sorted);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifScreenFlags.Sorted, value);
            }
        }

        [Obsolete("Recommend default value of zero.")]
        public byte ColorResolution
        {
            get
            {
                var maskedResolution = (byte)(this.flags & colorResolutionMask);
                // Example: flags 0xF7 masks to 0x70, which shifts to 7.
                return (byte)(maskedResolution >> 4);
            }
            set
            {
                // A value of 3 becomes 0x30. Bits beyond three are dropped by the mask, so 9
                // becomes 0x90 & 0x70 = 0x10.
                var resolutionShifted = (byte)(value << 4);
                var resolutionMasked = (byte)(resolutionShifted & colorResolutionMask);

                Bits.Unset(ref this.flags, colorResolutionMask);
                Bits.Set(ref this.flags, resolutionMasked);
            }
        }

        /// <summary>
        /// The size field n stands for 2^(n+1) entries. Values above 7 are masked, so setting 10
        /// stores 2.
        /// </summary>
        public byte GlobalColorTableSize
        {
            get
            {
                return (byte)(this.flags & colorTableSizeMask);
            }
            set
            {
                var sizeMasked = (byte)(value & colorTableSizeMask);

                Bits.Unset(ref this.flags, colorTableSizeMask);
                Bits.Set(ref this.flags, sizeMasked);
            }
        }

        /// <summary>
        /// Index into the global color table used for the background.
        /// </summary>
        public byte BackgroundColor
        {
            get
            {
                return this.bgColor;
            }
            set
            {
                this.bgColor = value;
            }
        }

        [Obsolete("Recommend default value of zero.")]
        public byte AspectRatio
        {
            get
            {
                return this.aspectRatio;
            }
            set
            {
                this.aspectRatio = value;
            }
        }
    }
}
