/*
 * Assembles an animated GIF from a list of frames and writes it as one binary stream. The stream
 * holds, in order, the header, the logical screen descriptor, an optional global color table, an
 * optional application extension, each frame, and a trailer byte. Disposal method, transparency
 * and the choice between a global table and per-frame tables are shared settings. They are passed
 * unchanged into every frame's Write. The canvas size is the union of all frame rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Galsavel.Framework.Imaging
{
	public class AnimatedGif
	{
		/// <summary>
		/// False by default, which makes every frame write its own color table until
		/// SetGlobalColorTable is called.
		/// </summary>
		private bool globalColorTable = false;
		private bool repeat = true;
		private List<AnimatedGifFrame> frames;
		private GifColorTable colorTable;
		private GifDisposalMethod disposalMethod = GifDisposalMethod.DontCare;
		private byte transparentColor;
		private bool transparency;

		public AnimatedGif()
		{
			this.frames = new List<AnimatedGifFrame>();
		}

		public AnimatedGif(List<AnimatedGifFrame> frames)
		{
			// The list is kept by reference, so later edits to the caller's list change what Save
			// writes.
			this.frames = frames;
		}

		public AnimatedGif(params AnimatedGifFrame[] frames)
		{
			this.frames = frames.ToList<AnimatedGifFrame>();
		}

		public void Save(string filename)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Create))
			{
				Save(stream);
			}
		}

		public void Save(Stream stream)
		{
			// Disposing the BinaryWriter also closes the underlying stream, so a stream passed in
			// cannot be used after Save returns.
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				// Header
				GifHeader header = new GifHeader();

				// Logical screen descriptor
				GifLogicalScreenDescriptor desc = new GifLogicalScreenDescriptor();
				// Without a table from SetGlobalColorTable the frames keep their own tables.
				desc.HasGlobalColorTable = globalColorTable && colorTable != null;
				if (desc.HasGlobalColorTable)
				{
					desc.GlobalColorTableSize = GifHelper.ColorTableSizeFromEntries(colorTable.Entries.Length);
				}
				else
				{
					desc.GlobalColorTableSize = 0;
				}

				// Starting from a 1x1 rectangle at the origin keeps the canvas at least 1x1 and
				// anchored at (0,0). A frame at (10,5) of size 20x20 gives a union of 30x25.
				Rectangle totalRect = new Rectangle(0, 0, 1, 1);
				foreach (var frame in frames)
				{
					Rectangle frameRect = new Rectangle(frame.Location, frame.Size);
					totalRect = Rectangle.Union(frameRect, totalRect);
				}
				desc.Width = (UInt16)totalRect.Width;
				desc.Height = (UInt16)totalRect.Height;

				// Application extension
				GifApplicationExtension applicationExtension = null;
				// The application extension is written only when Repeat is set, and it goes after
				// the global table and before the first frame.
				if (repeat)
				{
					applicationExtension = new GifApplicationExtension();
				}

				// Write to stream.
				header.Write(writer);
				desc.Write(writer);

				// The GIF format requires the global color table to follow the logical screen
				// descriptor directly, so this write order must not change.
				if (globalColorTable && colorTable != null)
				{
					colorTable.Write(writer);
				}

				if (applicationExtension != null)
				{
					applicationExtension.Write(writer);
				}

				// Write frames to stream.
				foreach (var frame in frames)
				{
					// Passing !desc.HasGlobalColorTable tells each frame whether it must write its
					// own local color table.
					frame.Write(writer, disposalMethod, !desc.HasGlobalColorTable, transparency, transparentColor);
				}

				// End the stream.
				writer.Write((byte)0x3b);
			}
		}

		public void SetGlobalColorTable(ColorPalette palette)
		{
			// This replaces any earlier table and switches global mode on, so frames stop writing
			// local tables.
			colorTable = new GifColorTable(palette);
			globalColorTable = true;
		}

		public List<AnimatedGifFrame> Frames
		{
			get { return frames; }
			set { frames = value; }
		}

		public bool GlobalColorTable
		{
			get { return globalColorTable; }
			set { globalColorTable = value; }
		}

		public bool Repeat
		{
			get { return repeat; }
			set { repeat = value; }
		}

		public bool Transparency
		{
			get { return transparency; }
			set { transparency = value; }
		}

		public byte TransparentColor
		{
			get { return transparentColor; }
			set { transparentColor = value; }
		}

		public GifDisposalMethod DisposalMethod
		{
			get { return disposalMethod; }
			set { disposalMethod = value; }
		}
	}
}
