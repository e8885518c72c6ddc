/*
 * Saves bitmaps in fixed formats and crops them by cloning a rectangle. It also finds the smallest
 * rectangle that holds every pixel with nonzero alpha. GetImageBounds scans from the left, top,
 * right and bottom in turn, and each scan starts from the edges already found. The optional onIdle
 * callback runs after each fully transparent column or row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Galsavel.Framework.Imaging
{
	public static class ImageHelper
	{
		public static void SaveAsPng(Bitmap bitmap, string fileName)
		{
			bitmap.Save(fileName, ImageFormat.Png);
		}

		public static void SaveAsGif(Bitmap bitmap, string fileName)
		{
			bitmap.Save(fileName, ImageFormat.Gif);
		}

		public static void SaveAsAnimatedGif(List<Bitmap> frames, List<TimeSpan> durations, string fileName)
		{
			// One palette for all frames, written once as the global color table; the quantizer
			// keeps its last entry for transparent pixels.
			PaletteQuantizer quantizer = new PaletteQuantizer();
			foreach (Bitmap frame in frames)
				quantizer.Add(frame);
			quantizer.ProcessAll();

			AnimatedGif gif = new AnimatedGif();
			for (int i = 0; i < quantizer.Bitmaps.Count; i++)
				gif.Frames.Add(new AnimatedGifFrame(quantizer.Bitmaps[i], durations[i], Point.Empty));
			gif.SetGlobalColorTable(quantizer.Bitmaps[0].Palette);
			gif.Transparency = quantizer.Transparency;
			gif.TransparentColor = 255;
			gif.Save(fileName);
		}

		public static void Crop(ref Bitmap bitmap, Rectangle rect)
		{
			// The caller's variable is replaced with the cropped bitmap, and the old bitmap is
			// disposed.
			bitmap = Crop(bitmap, rect);
		}

		public static Bitmap Crop(Bitmap bitmap, Rectangle rect)
		{
			// Crop disposes its input, so the original must not be used afterwards; rect must lie
			// inside the bitmap.
			Bitmap result = bitmap.Clone(rect, bitmap.PixelFormat);
			bitmap.Dispose();
			return result;
		}

		public static Rectangle GetImageBounds(Bitmap bitmap, IdleDelegate onIdle = null)
		{
			// In Format32bppArgb each pixel is 4 bytes in B, G, R, A order, so offset +3 is the
			// alpha byte. The ReadWrite lock writes the unchanged bytes back on Dispose.
			using (BitmapByteData bitmapData = new BitmapByteData(bitmap, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
			{
				byte[] bytes = bitmapData.Bytes;

				Point start = new Point(-1, -1);
				Point end = new Point(-1, -1);

				for (int x = 0; x < bitmap.Width; x++)
				{
					// The scan of column x starts at its alpha byte in row 0 and steps down one
					// stride per row.
					int pixelPos = x * 4 + 3;
					for (int y = 0; y < bitmap.Height; y++)
					{
						if (bytes[pixelPos] != 0)
						{
							start.X = x;
							break;
						}
						pixelPos += bitmapData.Stride;
					}
					if (start.X > -1)
						break;

					if (onIdle != null)
						onIdle();
				}

				// With no visible pixel at all, the result is Rectangle.Empty.
				if (start.X < 0)
					return Rectangle.Empty;

				// Columns left of start.X are known to be transparent, so the top scan starts
				// there.
				for (int y = 0; y < bitmap.Height; y++)
				{
					int pixelPos = y * bitmapData.Stride + start.X * 4 + 3;
					for (int x = start.X; x < bitmap.Width; x++)
					{
						if (bytes[pixelPos] != 0)
						{
							start.Y = y;
							break;
						}
						pixelPos += 4;
					}
					if (start.Y > -1)
						break;

					if (onIdle != null)
						onIdle();
				}

				// The right scan only checks rows from start.Y down, since rows above start.Y are
				// empty.
				for (int x = bitmap.Width - 1; x >= start.X; x--)
				{
					int pixelPos = start.Y * bitmapData.Stride + x * 4 + 3;
					for (int y = start.Y; y < bitmap.Height; y++)
					{
						if (bytes[pixelPos] != 0)
						{
							// End coordinates are exclusive: a visible pixel in column x makes
							// end.X equal x + 1.
							end.X = x + 1;
							break;
						}
						pixelPos += bitmapData.Stride;
					}
					if (end.X > -1)
						break;

					if (onIdle != null)
						onIdle();
				}

				for (int y = bitmap.Height - 1; y >= start.Y; y--)
				{
					int pixelPos = y * bitmapData.Stride + start.X * 4 + 3;
					for (int x = start.X; x < bitmap.Width; x++)
					{
						if (bytes[pixelPos] != 0)
						{
							end.Y = y + 1;
							break;
						}
						pixelPos += 4;
					}
					if (end.Y > -1)
						break;

					if (onIdle != null)
						onIdle();
				}

				// Example: the only opaque pixel at (2,3) in a 5x5 image gives start (2,3) and end
				// (3,4), so the result is (2,3,1,1).
				start.X = Math.Max(start.X, 0);
				start.Y = Math.Max(start.Y, 0);
				end.X = Math.Min(end.X, bitmap.Width);
				end.Y = Math.Min(end.Y, bitmap.Height);

				return new Rectangle(start.X, start.Y, end.X - start.X, end.Y - start.Y);
			}
		}
	}
}
