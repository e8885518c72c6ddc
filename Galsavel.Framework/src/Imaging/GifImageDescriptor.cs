/*
 * Holds a GIF image descriptor: frame position and size as 16-bit values, plus a flags byte for
 * local color table, sorting, interlacing and table size. The reader constructor expects the 0x2C
 * separator to be consumed already, while Write emits the separator itself. AnimatedGifFrame edits
 * the position and table flags before writing.
 */
using Galsavel.Framework.BitOps;
using System;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class GifImageDescriptor
    {
        /// <summary>
        /// The low three bits of flags hold the local color table size field n, which in the GIF
        /// format means 2^(n+1) entries; for example, 7 means 256.
        /// </summary>
        const byte colorTableSizeMask = 0x7;

        public const byte Separator = 0x2C;
        byte flags;
        GifUShort left = new GifUShort();
        GifUShort top = new GifUShort();
        GifUShort width = new GifUShort();
        GifUShort height = new GifUShort();

        public GifImageDescriptor()
        {
        }

        public GifImageDescriptor(BinaryReader reader)
        {
            left = new GifUShort(reader.ReadBytes(2));
            top = new GifUShort(reader.ReadBytes(2));
            width = new GifUShort(reader.ReadBytes(2));
            height = new GifUShort(reader.ReadBytes(2));
            // Nine bytes in all: four 16-bit fields, then the flags byte.
            flags = reader.ReadByte();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Separator);
            writer.Write(left.GetBytes());
            writer.Write(top.GetBytes());
            writer.Write(width.GetBytes());
            writer.Write(height.GetBytes());
            writer.Write(flags);
        }

        public bool HasLocalColorTable
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifImageFlags.LocalColorTable);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifImageFlags.LocalColorTable, value);
            }
        }

        /// <summary>
        /// Values wider than three bits are masked, so setting 9 stores 9 &amp; 7 = 1.
        /// </summary>
        public byte LocalColorTableSize
        {
            get
            {
                return (byte)(this.flags & colorTableSizeMask);
            }
            set
            {
                var sizeMasked = (byte)(value & colorTableSizeMask);

                // The old size bits are cleared first so the new size does not combine with them.
                Bits.Unset(ref this.flags, colorTableSizeMask);
                Bits.Set(ref this.flags, sizeMasked);
            }
        }

        public bool Sorted
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifImageFlags.Sorted);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifImageFlags.Sorted, value);
            }
        }

        public bool Interlaced
        {
            get
            {
                return Flags.IsSet(this.flags, (int)GifImageFlags.Interlaced);
            }
            set
            {
                Bits.Set(ref this.flags, (byte)GifImageFlags.Interlaced, value);
            }
        }

        /// <summary>
        /// Left and Top give the frame's offset on the canvas; AnimatedGifFrame sets them from its
        /// location.
        /// </summary>
        public UInt16 Left
        {
            get
            {
                return this.left.Value;
            }
            set
            {
                this.left.Value = value;
            }
        }

        public UInt16 Top
        {
            get
            {
                return this.top.Value;
            }
            set
            {
                this.top.Value = value;
            }
        }

        public UInt16 Width
        {
            get
            {
                return this.width.Value;
            }
            set
            {
                this.width.Value = value;
            }
        }

        public UInt16 Height
        {
            get
            {
                return this.height.Value;
            }
            set
            {
                this.height.Value = value;
            }
        }
    }
}
