/*
 * Holds one frame of an animated GIF built from a Bitmap. The bitmap is saved as a GIF into
 * memory, and the blocks of its first image are parsed back into header, screen descriptor, color
 * tables, graphics control extension, image descriptor and compressed data. Write emits only the
 * frame-level blocks, after patching delay, position, disposal and color-table flags, so the
 * caller must supply the file header, screen descriptor and trailer. Write changes the stored
 * extension and descriptor in place, so their new values persist into later calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class AnimatedGifFrame
    {
        TimeSpan duration;
        Point location;

        GifHeader header;
        GifLogicalScreenDescriptor screen;

        GifColorTable globalColorTable;
        GifGraphicsControlExtension gfxExtension;

        GifImageDescriptor descriptor;
        GifColorTable localColorTable;
        GifImageData image;

        /// <summary>
        /// Duration and location are held here and only applied to the blocks when Write runs.
        /// </summary>
        public AnimatedGifFrame(Bitmap bitmap, TimeSpan duration, Point location)
        {
            this.duration = duration;
            this.location = location;

            using (var stream = new MemoryStream())
            {
                // Re-encoding through GDI+ yields a complete GIF stream for ReadGifData to parse;
                // the stream is rewound before it is read.
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);
                stream.Seek(0, SeekOrigin.Begin);

                using (BinaryReader reader = new BinaryReader(stream))
                    ReadGifData(reader);
            }
        }

        public void Write(BinaryWriter writer, GifDisposalMethod disposalMethod,
                          bool useColorTable, bool transparency, byte transparentColor)
        {
            GifColorTable table = null;

            // DontCare keeps the disposal method read from the saved bitmap, because the
            // extension's setter rejects that value.
            if (disposalMethod != GifDisposalMethod.DontCare)
            {
                this.gfxExtension.DisposalMethod = disposalMethod;
            }

            // Without its own color table the frame depends on a global table the caller writes.
            // The local-table flags and size are cleared, and the given transparency settings are
            // applied.
            if (!useColorTable)
            {
                this.gfxExtension.Transparency = transparency;
                this.gfxExtension.TransparentColor = transparentColor;
                this.descriptor.HasLocalColorTable = false;
                this.descriptor.LocalColorTableSize = 0;
                this.descriptor.Sorted = false;
            }
            else
            {
                // The frame's own local table is preferred. Otherwise the saved bitmap's global
                // table is written as this frame's local table, with its size field derived from
                // the entry count.
                table = this.localColorTable;
                if (table == null)
                    table = this.globalColorTable;

                this.descriptor.HasLocalColorTable = true;
                this.descriptor.LocalColorTableSize = GifHelper.ColorTableSizeFromEntries(table.Entries.Length);
            }

            // GIF delays are in hundredths of a second. For example, a 0.033 s duration rounds to
            // 0.03 and becomes 3.
            this.gfxExtension.Delay = (UInt16)(Math.Round(Math.Round(duration.TotalSeconds, 2) * 100));
            this.descriptor.Left = (UInt16)location.X;
            this.descriptor.Top = (UInt16)location.Y;

            // Blocks are written in GIF frame order: control extension, descriptor with its
            // separator, optional local table, then image data.
            this.gfxExtension.Write(writer);
            this.descriptor.Write(writer);
            if (useColorTable)
                table.Write(writer);
            this.image.Write(writer);
        }

        /// <summary>
        /// Expects the reader at the start of a GIF stream. If no graphics control extension comes
        /// before the image, the default one created here is kept.
        /// </summary>
        protected virtual void ReadGifData(BinaryReader reader)
        {
            this.header = new GifHeader(reader);
            this.screen = new GifLogicalScreenDescriptor(reader);

            this.globalColorTable = null;
            this.gfxExtension = new GifGraphicsControlExtension();

            if (screen.HasGlobalColorTable)
                this.globalColorTable = new GifColorTable(reader, GifHelper.EntriesFromColorTableSize(screen.GlobalColorTableSize));

            // Scans byte by byte up to the image separator. An extension introducer is followed by
            // its type byte. Graphics control extensions are kept, while plain-text, comment and
            // application extensions are parsed only to move past their bytes. For any other type,
            // only the type byte is consumed.
            var nextByte = reader.ReadByte();
            while (nextByte != GifImageDescriptor.Separator)
            {
                if (nextByte == GifExtension.Introducer)
                {
                    var extensionType = reader.ReadByte();
                    switch (((GifExtensionType)extensionType))
                    {
                        case GifExtensionType.Graphics:
                            this.gfxExtension = new GifGraphicsControlExtension(reader);
                            break;
                        case GifExtensionType.PlainText:
                            new GifPlainTextExtension(reader);
                            break;
                        case GifExtensionType.Comment:
                            new GifCommentExtension(reader);
                            break;
                        case GifExtensionType.Application:
                            new GifApplicationExtension(reader);
                            break;
                    }
                }

                nextByte = reader.ReadByte();
            }
            // The loop has already consumed the separator, and the descriptor's reader constructor
            // relies on that.
            this.descriptor = new GifImageDescriptor(reader);

            this.localColorTable = null;
            if (this.descriptor.HasLocalColorTable)
                this.localColorTable = new GifColorTable(reader, GifHelper.EntriesFromColorTableSize(this.descriptor.LocalColorTableSize));

            this.image = new GifImageData(reader);
        }

        /// <summary>
        /// Size, Width and Height come from the logical screen of the saved bitmap, not from the
        /// image descriptor.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(this.screen.Width, this.screen.Height);
            }
        }

        public UInt16 Width
        {
            get
            {
                return this.screen.Width;
            }
        }

        public UInt16 Height
        {
            get
            {
                return this.screen.Height;
            }
        }

        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                this.location = value;
            }
        }

        /// <summary>
        /// Left and Top edit the stored location, which Write copies into the descriptor.
        /// </summary>
        public int Left
        {
            get
            {
                return this.location.X;
            }
            set
            {
                this.location.X = value;
            }
        }

        public int Top
        {
            get
            {
                return this.location.Y;
            }
            set
            {
                this.location.Y = value;
            }
        }

        /// <summary>
        /// Reads and writes the stored control extension directly; the setter throws for DontCare.
        /// </summary>
        public GifDisposalMethod DisposalMethod
        {
            get
            {
                return this.gfxExtension.DisposalMethod;
            }
            set
            {
                this.gfxExtension.DisposalMethod = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return this.duration;
            }
            set
            {
                this.duration = value;
            }
        }
    }
}
