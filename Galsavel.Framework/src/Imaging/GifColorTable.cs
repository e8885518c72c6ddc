/*
 * Holds GIF palette entries as Colors and converts them to and from the packed RGB triplets of a
 * color table, three bytes per entry with no alpha.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Galsavel.Framework.Imaging
{
    public class GifColorTable
    {
        Color[] entries;

        public GifColorTable(ColorPalette palette)
        {
            entries = new Color[palette.Entries.Count()];

            palette.Entries.CopyTo(entries, 0);
        }

        /// <summary>
        /// Reads numColors triplets of 3 bytes each, so 256 colors consume 768 bytes.
        /// Color.FromArgb makes each entry fully opaque.
        /// </summary>
        public GifColorTable(BinaryReader reader, int numColors)
        {
            entries = new Color[numColors];

            for (int i = 0; i < numColors; i++)
            {
                byte r = reader.ReadByte();
                byte g = reader.ReadByte();
                byte b = reader.ReadByte();
                
                entries[i] = Color.FromArgb(r, g, b);
            }
        }

        public void Write(BinaryWriter writer)
        {
            foreach (var entry in entries)
            {
                writer.Write(entry.R);
                writer.Write(entry.G);
                writer.Write(entry.B);
            }
        }

        /// <summary>
        /// Write emits whatever array is stored here, and AnimatedGifFrame derives the size field
        /// from its length when writing.
        /// </summary>
        public Color[] Entries
        {
            get
            {
                return this.entries;
            }
            set
            {
                this.entries = value;
            }
        }
    }
}
