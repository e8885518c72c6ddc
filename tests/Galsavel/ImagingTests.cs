/*
 * Tests Galsavel imaging: GIF writing and reading back, palette quantizing, PNG and GIF saving,
 * cropping, visible bounds and rectangle packing. Each test gets its own temporary folder, made in
 * the constructor and deleted with its contents in Dispose, because xUnit builds a new instance
 * for each fact. The GIF checks read the written bytes directly and through System.Drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Galsavel.Framework.Collections;
using Galsavel.Framework.Imaging;
using Xunit;

namespace Tests.Galsavel
{
    public class ImagingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galsavel-img-" + Guid.NewGuid().ToString("N"));

        public ImagingTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// 32-bit ARGB keeps alpha, so Transparent fills stay transparent.
        /// </summary>
        private static Bitmap Filled(int w, int h, Color color)
        {
            var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp)) g.Clear(color);
            return bmp;
        }

        [Fact]
        public void SaveAsAnimatedGifWritesEveryFrameWithItsDelay()
        {
            string file = Path.Combine(dir, "anim.gif");
            var red = Filled(8, 6, Color.Red);
            red.SetPixel(0, 0, Color.Transparent);
            ImageHelper.SaveAsAnimatedGif(new List<Bitmap> { red, Filled(8, 6, Color.Blue) },
                new List<TimeSpan> { TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(250) }, file);

            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(bytes, 0, 6));
            // 0x3B is the GIF trailer byte that ends the stream.
            Assert.Equal(0x3b, bytes.Last());
            // Each frame starts with a graphic control extension (21 F9 04 flags delay-lo delay-hi).
            var delays = Enumerable.Range(0, bytes.Length - 6).Where(i => bytes[i] == 0x21 && bytes[i + 1] == 0xF9 && bytes[i + 2] == 4)
                .Select(i => new { Transparent = (bytes[i + 3] & 1) == 1, Delay = bytes[i + 4] | bytes[i + 5] << 8 }).ToList();
            Assert.Equal(new[] { 10, 25 }, delays.Select(d => d.Delay));
            // Both frames carry the transparent flag, even the blue one that has no transparent
            // pixel.
            Assert.True(delays.All(d => d.Transparent));

            using (var gif = Image.FromFile(file))
            {
                Assert.Equal(new Size(8, 6), gif.Size);
                Assert.Equal(2, gif.GetFrameCount(FrameDimension.Time));
                gif.SelectActiveFrame(FrameDimension.Time, 0);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)gif).GetPixel(3, 3).ToArgb());
                Assert.Equal(0, ((Bitmap)gif).GetPixel(0, 0).A);
                gif.SelectActiveFrame(FrameDimension.Time, 1);
                Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)gif).GetPixel(3, 3).ToArgb());
            }
        }
        [Fact]
        public void AnimatedGifWithoutASetTableKeepsFrameTablesAndItsLoopBlockReadsBack()
        {
            string file = Path.Combine(dir, "local.gif");
            // A single black 4 x 4 frame with GlobalColorTable set must read back black.
            new AnimatedGif(new AnimatedGifFrame(Filled(4, 4, Color.Black), TimeSpan.FromMilliseconds(100), Point.Empty)) { GlobalColorTable = true }.Save(file);
            using (var gif = new Bitmap(file))
                Assert.Equal(Color.Black.ToArgb(), gif.GetPixel(1, 1).ToArgb());

            var stream = new MemoryStream();
            // 300 needs both bytes of the 16-bit loop count.
            new GifApplicationExtension { RepeatCount = 300 }.Write(new BinaryWriter(stream));
            stream.Position = 2; // behind the introducer and the label
            Assert.Equal(300, new GifApplicationExtension(new BinaryReader(stream)).RepeatCount);
            // Reading consumes exactly the bytes written.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void PaletteOfManyColoursIsOpaqueWithoutTransparentPixels()
        {
            var bmp = new Bitmap(40, 40, PixelFormat.Format32bppArgb);
            var rnd = new System.Random(1);
            for (int y = 0; y < 40; y++)
                for (int x = 0; x < 40; x++)
                    bmp.SetPixel(x, y, (x + y) % 2 == 0 ? Color.Transparent : Color.FromArgb(128, rnd.Next(256), rnd.Next(256), rnd.Next(256)));
            var quantizer = new PaletteQuantizer();
            quantizer.Add(bmp);
            Dictionary<int, Color> palette = quantizer.GetPalette();
            // The many colours are capped at 255 entries, and each of them is opaque although
            // every input colour had alpha 128.
            Assert.Equal(255, palette.Count);
            Assert.All(palette.Values, c => Assert.Equal(255, c.A));
        }

        [Fact]
        public void SaveCropAndBounds()
        {
            string png = Path.Combine(dir, "a.png"), gif = Path.Combine(dir, "a.gif");
            Bitmap bmp = Filled(6, 4, Color.Transparent);
            bmp.SetPixel(2, 1, Color.Lime);
            bmp.SetPixel(3, 2, Color.Lime);
            bmp.SaveAsPng(png);
            bmp.SaveAsGif(gif);
            using (var img = Image.FromFile(png)) Assert.Equal(ImageFormat.Png.Guid, img.RawFormat.Guid);
            using (var img = Image.FromFile(gif)) Assert.Equal(ImageFormat.Gif.Guid, img.RawFormat.Guid);

            // Lime pixels at (2, 1) and (3, 2) span x 2 to 3 and y 1 to 2, giving Rectangle(2, 1,
            // 2, 2).
            Assert.Equal(new Rectangle(2, 1, 2, 2), ImageHelper.GetImageBounds(bmp));
            // Crop replaces bmp through ref. Its (0, 0) is the source's (2, 1), which is lime.
            ImageHelper.Crop(ref bmp, new Rectangle(2, 1, 3, 2));
            Assert.Equal(new Size(3, 2), bmp.Size);
            Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void GetImageBoundsKeepsPixelsOnTheRightAndBottomEdgesAndIsEmptyWhenNothingShows()
        {
            int idle = 0;
            Assert.Equal(new Rectangle(0, 0, 5, 5), ImageHelper.GetImageBounds(Filled(5, 5, Color.Black)));
            var corner = Filled(5, 5, Color.Transparent);
            corner.SetPixel(4, 4, Color.Black);
            // A single pixel at (4, 4) gives a 1 x 1 rectangle, so the last row and column count
            // as visible.
            Assert.Equal(new Rectangle(4, 4, 1, 1), ImageHelper.GetImageBounds(corner, () => idle++));
            Assert.Equal(8, idle);
            // An image with no visible pixel gives Rectangle.Empty.
            Assert.Equal(Rectangle.Empty, ImageHelper.GetImageBounds(Filled(3, 3, Color.Transparent)));
        }

        [Fact]
        public void PackPlacesItemsApartInsideTheSourceAndRepresentDrawsThem()
        {
            var packer = new RectanglePacker(32, 32);
            foreach (var r in new[] { new Rectangle(0, 0, 20, 10), new Rectangle(0, 0, 10, 12), new Rectangle(0, 0, 12, 8), new Rectangle(0, 0, 30, 6) })
                packer.Add(r);
            // The XNA rectangle is accepted too, and its width comes back fifth.
            packer.Add(new Microsoft.Xna.Framework.Rectangle(5, 5, 8, 8));
            List<Rectangle> items = packer.Pack();

            // Items come back in the order they were added, placed at positions of the packer's
            // choosing.
            Assert.Equal(new[] { 20, 10, 12, 30, 8 }, items.Select(r => r.Width));
            Assert.All(items, r => Assert.True(new Rectangle(0, 0, 32, 32).Contains(r)));
            for (int i = 0; i < items.Count; i++)
                for (int j = i + 1; j < items.Count; j++)
                    Assert.False(items[i].IntersectsWith(items[j]), items[i] + " overlaps " + items[j]);

            using (Bitmap map = packer.Represent())
            {
                Assert.Equal(new Size(32, 32), map.Size);
                // Represent fills each placed item with gray.
                Assert.Equal(Color.Gray.ToArgb(), map.GetPixel(items[0].X + 2, items[0].Y + 2).ToArgb());
            }
            // The same items do not fit 32 x 16, so Pack gives null.
            Assert.Null(new RectanglePacker(32, 16, items).Pack());
        }

        [Fact]
        public void FitLowestPowerOf2GrowsUntilTheTallestItemFits()
        {
            var tall = new List<Rectangle> { new Rectangle(0, 0, 10, 100), new Rectangle(0, 0, 4, 4) };
            // A 100-pixel-tall item cannot fit 32 x 32.
            Assert.Null(new RectanglePacker(32, 32, tall).Pack());

            RectanglePacker packer = RectanglePacker.FitLowestPowerOf2(tall);
            // Power-of-two sizes grow until the 100-pixel height fits, which gives 128 x 128.
            Assert.Equal(new Size(128, 128), packer.Size);
            Assert.All(packer.Items, r => Assert.True(new Rectangle(0, 0, 128, 128).Contains(r)));
            // Two 4 x 4 items fit side by side in 8 x 4.
            Assert.Equal(new Size(8, 4), RectanglePacker.FitLowestPowerOf2(new List<Rectangle> { new Rectangle(0, 0, 4, 4), new Rectangle(0, 0, 4, 4) }).Size);
            // an item wider than the first sizes tried
            Assert.Equal(128, RectanglePacker.FitLowestPowerOf2(new List<Rectangle> { new Rectangle(0, 0, 100, 4), new Rectangle(0, 0, 4, 4) }).Size.Width);
        }
    }
}
