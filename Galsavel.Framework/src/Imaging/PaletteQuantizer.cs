/*
 * Builds one shared 8-bit indexed palette for a group of 32-bit bitmaps and remaps each bitmap to
 * it. Add counts every pixel's ARGB value into colorCounts and keeps the bitmap. GetPalette
 * reduces those colors through FilterColors and FilterSet, sorts them and writes them into a 1×1
 * indexed bitmap whose ColorPalette is reused. ProcessBitmap then maps each source pixel to the
 * nearest palette index, remembering each answer in cache. GetPalette must run before any
 * ProcessBitmap call, because it creates palette, cache and paletteBitmap and sets maxColors;
 * ProcessAll does both steps in order for all added bitmaps.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Galsavel.Framework.Random;

namespace Galsavel.Framework.Imaging
{
    public class PaletteQuantizer
    {
        /// <summary>
        /// Pixel counts keyed by raw ARGB value, summed over every Add call; the keys are the
        /// candidate colors, and the counts drive the most-frequent fallback in FilterColors.
        /// </summary>
        private Dictionary<int, int> colorCounts;
        private int seed;
        private int maxColors;
        private List<Bitmap> bitmaps;
        private Dictionary<int, Color> palette;
        /// <summary>
        /// Maps an alpha-normalised source color to its chosen palette index. GetPalette resets it,
        /// and it is reused across ProcessBitmap calls, so each distinct color is searched only
        /// once per palette.
        /// </summary>
        private Dictionary<Color, int> cache;
        /// <summary>
        /// Only its PixelFormat and Palette are used, as the template for every output bitmap.
        /// </summary>
        private Bitmap paletteBitmap;

        /// <summary>
        /// Seed used by the parameterless constructor; because it is static, setting it affects
        /// every quantizer created afterwards.
        /// </summary>
        private static int defaultSeed = 4375328;

        public static int DefaultSeed
        {
            get { return PaletteQuantizer.defaultSeed; }
            set { PaletteQuantizer.defaultSeed = value; }
        }

        public PaletteQuantizer()
            : this(DefaultSeed)
        {
            this.seed = DefaultSeed;
        }

        /// <summary>
        /// Palette size before GetPalette reserves an index for transparency.
        /// </summary>
        int defaultMaxColors = 256;
        bool transparency = true;

        public PaletteQuantizer(int seed)
        {
            this.seed = seed;
            colorCounts = new Dictionary<int, int>(256);
            bitmaps = new List<Bitmap>();
        }

        public void Add(Bitmap bitmap)
        {
            // Only 32-bit formats are accepted; pixels are then read as Format32bppArgb, so each
            // pixel fits in one int.
            if (Bitmap.GetPixelFormatSize(bitmap.PixelFormat) != 32)
                throw new NotSupportedException("Quantizer can only quantize bitmaps with a depth of 32 bits per pixel.");

            BitmapData bitmapData = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            if (bitmapData.Stride % 4 != 0)
                throw new NotSupportedException("Bitmap stride was not divisible by 4.");

            int[] bits = new int[bitmapData.Stride / 4 * bitmap.Height];
            Marshal.Copy(bitmapData.Scan0, bits, 0, bits.Length);
            bitmap.UnlockBits(bitmapData);

            // Ints of row padding to skip after each row: a stride of 44 bytes for a 10-pixel row
            // gives 44 / 4 − 10 = 1.
            int bitoff = bitmapData.Stride / 4 - bitmap.Width;
            int i = 0;

            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    if (colorCounts.ContainsKey(bits[i]))
                        colorCounts[bits[i]]++;
                    else
                        colorCounts[bits[i]] = 1;

                    i++;
                }

                i += bitoff;
            }

            // The bitmap object itself is kept; ProcessAll later replaces this list entry with the
            // quantized result.
            bitmaps.Add(bitmap);
        }

        public virtual void ProcessAll()
        {
            // The palette comes first, since ProcessBitmap depends on the cache, palette and
            // paletteBitmap that it creates.
            this.GetPalette();

            for (int i = 0; i < bitmaps.Count; i++)
            {
                bitmaps[i] = this.ProcessBitmap(bitmaps[i]);
                bitmaps[i].Palette = paletteBitmap.Palette;
            }
        }

        public virtual Bitmap ProcessBitmap(Bitmap bitmap)
        {
            this.ProcessBitmap(ref bitmap);
            return bitmap;
        }

        /// <summary>
        /// Replaces the reference with a new 8bpp indexed bitmap of the same size; the original
        /// bitmap is only read and is not disposed here.
        /// </summary>
        public virtual void ProcessBitmap(ref Bitmap bitmap)
        {
            Bitmap newBitmap = new Bitmap(bitmap.Width, bitmap.Height, paletteBitmap.PixelFormat);
            newBitmap.Palette = paletteBitmap.Palette;

            BitmapData data = newBitmap.LockBits(new Rectangle(Point.Empty, newBitmap.Size), ImageLockMode.WriteOnly, newBitmap.PixelFormat);
            // One byte per destination pixel, sized by the indexed stride, which may include row
            // padding.
            byte[] bits = new byte[data.Stride * newBitmap.Height];

            BitmapData bitmapData = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] srcBits = new int[bitmapData.Stride / 4 * bitmap.Height];
            Marshal.Copy(bitmapData.Scan0, srcBits, 0, srcBits.Length);
            bitmap.UnlockBits(bitmapData);

            int srcOff = bitmapData.Stride / 4 - bitmap.Width;
            // Padding bytes at the end of each destination row, one byte per pixel: a 10-pixel row
            // with a stride of 12 gives 2.
            int dstOff = data.Stride - newBitmap.Width;

            int i = 0, j = 0;
            Color defaultColor = Color.FromArgb(0, 0, 0, 0);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color srcColor = Color.FromArgb(srcBits[i]);
                    // Fully transparent pixels collapse to one key, but only while Transparency is
                    // on. Every other pixel has its alpha forced to 255, so partial alpha is
                    // ignored and cache keys match the opaque palette colors.
                    if (Transparency && srcColor.A == 0)
                        srcColor = defaultColor;
                    else
                        srcColor = Color.FromArgb(255, srcColor.R, srcColor.G, srcColor.B);

                    byte b;
                    if (cache.ContainsKey(srcColor))
                        b = (byte)cache[srcColor];
                    else
                    {
                        KeyValuePair<int, Color> kvp;
                        // Finds the nearest palette entry by Manhattan RGB distance; for example,
                        // (100,100,100) is 10+10+0 = 20 from (90,110,100). OrderBy is stable, so a
                        // tie goes to the lower index. A transparent pixel skips the search and
                        // takes index maxColors, which is 255 when Transparency is on and is the
                        // entry GetPalette sets to Color.Transparent.
                        if (srcColor != defaultColor)
                            kvp = palette.Where<KeyValuePair<int, Color>>((kvp2) => { return kvp2.Value.A > 0; }).OrderBy<KeyValuePair<int, Color>, int>((kvp2) =>
                            {
                                Color c2 = kvp2.Value;
                                return Math.Abs(c2.R - srcColor.R) + Math.Abs(kvp2.Value.G - srcColor.G) + Math.Abs(kvp2.Value.B - srcColor.B);
                            }).First<KeyValuePair<int, Color>>();
                        else
                            kvp = new KeyValuePair<int, Color>(maxColors, defaultColor);

                        cache[srcColor] = kvp.Key;
                        b = (byte)kvp.Key;
                    }

                    bits[j] = b;

                    i++;
                    j++;
                }

                i += srcOff;
                j += dstOff;
            }

            Marshal.Copy(bits, 0, data.Scan0, bits.Length);
            newBitmap.UnlockBits(data);

            bitmap = newBitmap;
        }

        public virtual Dictionary<int, Color> GetPalette()
        {
            // One index is held back for the transparent entry, which leaves 255 for image colors.
            maxColors = defaultMaxColors;
            if (Transparency)
                maxColors--;

            palette = new Dictionary<int, Color>(256);
            // Sorting by hue, then saturation, then descending brightness decides the index order,
            // which also settles nearest-color ties in ProcessBitmap.
            IEnumerable<Color> colors = FilterColors().OrderBy(col => col.GetHue()).ThenBy(col => col.GetSaturation()).ThenByDescending(col => col.GetBrightness());

            PixelFormat format = PixelFormat.Format8bppIndexed;
            paletteBitmap = new Bitmap(1, 1, format);

            ColorPalette pal = paletteBitmap.Palette;
            int i = 0;
            foreach (Color c in colors)
            {
                pal.Entries[i] = c;
                palette[i] = c;
                i++;
            }
            // Entries after the chosen colors are padded with black, except that the last one
            // becomes transparent when Transparency is on. For example, 200 colors fill indexes
            // 0–199, 200–254 are black, and 255 is transparent.
            for (int j = i; j < pal.Entries.Count(); j++)
            {
                if (Transparency && j == pal.Entries.Count() - 1)
                    pal.Entries[j] = Color.Transparent;
                else
                    pal.Entries[j] = Color.Black;
            }

            // The palette is assigned back because Bitmap.Palette returns a copy, so editing
            // Entries alone does not change the bitmap.
            paletteBitmap.Palette = pal;

            // A new palette invalidates every earlier lookup.
            cache = new Dictionary<Color, int>();
            return palette;
        }

        protected virtual IEnumerable<Color> FilterColors()
        {
            // The keys are listed once and then reordered by Shuffle with the seed. Distinct keeps
            // the first color of each group, so this order decides which colors survive below, and
            // the list makes every re-enumeration see the same order.
            var channels = colorCounts.Keys.ToList();
            channels.Shuffle<int>(seed);

            IEnumerable<Color> baseSet;

            if (Transparency)
            {
                baseSet = channels.Select<int, Color>((entry) => Color.FromArgb(entry));
                // Fully transparent colors are dropped and the rest are made opaque, so colors
                // that differ only in alpha can appear more than once.
                baseSet = baseSet.Where<Color>((color) => color.A > 0).Select<Color, Color>(color => Color.FromArgb(255, color.R, color.G, color.B));
            }
            else
            {
                baseSet = channels.Select<int, Color>((entry) => { var color = Color.FromArgb(entry); return Color.FromArgb(255, color.R, color.G, color.B); });
            }

            IEnumerable<Color> filtered;

            // Only a set larger than maxColors is reduced; otherwise every candidate becomes a
            // palette color.
            if (baseSet.Count() > maxColors)
            {
                HueComparer hueComparer = new HueComparer();
                SatComparer satComparer = new SatComparer();
                LitComparer litComparer = new LitComparer();

                var hueList = baseSet.Distinct(hueComparer);
                var satList = baseSet.Distinct(satComparer);
                var litList = baseSet.Distinct(litComparer);

                // Starts from whichever single property has the most distinct values, then lets
                // FilterSet narrow that set by the other two. For example, 400 distinct hues, 120
                // saturations and 90 brightnesses start from the 400 hue representatives.
                if (hueList.Count() >= satList.Count() && hueList.Count() >= litList.Count())
                    filtered = FilterSet(hueList, satComparer, litComparer);
                else if (satList.Count() >= litList.Count())
                    filtered = FilterSet(satList, hueComparer, litComparer);
                else
                    filtered = FilterSet(litList, hueComparer, satComparer);
            }
            else
                return baseSet;

            // If grouping still leaves maxColors or more, it falls back to the maxColors most
            // frequent colors by pixel count, with the same alpha handling.
            if (filtered.Count() >= maxColors)
                filtered = colorCounts.OrderByDescending<KeyValuePair<int, int>, int>((kvp) => kvp.Value).Select((kvp) => Color.FromArgb(kvp.Key))
                    .Where((color) => !Transparency || color.A > 0).Select((color) => Color.FromArgb(255, color.R, color.G, color.B)).Distinct().Take(maxColors);


            return filtered;
        }

        /// <summary>
        /// Returns set unchanged when it has fewer than maxColors. Otherwise it groups by cmp1 and
        /// by cmp2, then recurses on the larger result with the remaining comparer alone. At that
        /// last level it returns the cmp1 grouping without checking its size, and FilterColors
        /// checks the final count.
        /// </summary>
        IEnumerable<Color> FilterSet(IEnumerable<Color> set, IEqualityComparer<Color> cmp1, IEqualityComparer<Color> cmp2 = null)
        {
            if (set.Count() < maxColors)
                return set;

            var list1 = set.Distinct<Color>(cmp1);

            if (cmp2 != null)
            {
                var list2 = set.Distinct<Color>(cmp2);

                if (list1.Count() >= list2.Count())
                    return FilterSet(list1, cmp2, null);
                else
                    return FilterSet(list2, cmp1, null);
            }
            else
                return list1;
        }

        /// <summary>
        /// Two colors are equal when Color.GetHue alone matches; the hash uses the same float, so
        /// Equals and GetHashCode agree.
        /// </summary>
        private class HueComparer : IEqualityComparer<Color>
        {
            public bool Equals(Color a, Color b)
            {
                return a.GetHue() == b.GetHue();
            }

            public int GetHashCode(Color c)
            {
                return c.GetHue().GetHashCode();
            }
        }

        /// <summary>
        /// The same scheme as HueComparer, keyed on GetSaturation.
        /// </summary>
        private class SatComparer : IEqualityComparer<Color>
        {
            public bool Equals(Color a, Color b)
            {
                return a.GetSaturation() == b.GetSaturation();
            }

            public int GetHashCode(Color c)
            {
                return c.GetSaturation().GetHashCode();
            }
        }

        /// <summary>
        /// The same scheme as HueComparer, keyed on GetBrightness.
        /// </summary>
        private class LitComparer : IEqualityComparer<Color>
        {
            public bool Equals(Color a, Color b)
            {
                return a.GetBrightness() == b.GetBrightness();
            }

            public int GetHashCode(Color c)
            {
                return c.GetBrightness().GetHashCode();
            }
        }


        /// <summary>
        /// The list filled by Add; after ProcessAll its entries are the quantized bitmaps.
        /// </summary>
        public virtual List<Bitmap> Bitmaps
        {
            get { return bitmaps; }
        }

        /// <summary>
        /// Read by FilterColors, GetPalette and ProcessBitmap. Keep it unchanged between GetPalette
        /// and processing, since GetPalette fixes maxColors and the transparent index.
        /// </summary>
        public virtual bool Transparency
        {
            get { return transparency; }
            set { transparency = value; }
        }
    }
}
