// Stands in for XNA 4.0's Texture, Texture2D and RenderTarget2D: a texture holds real Color
// pixels (GetData/SetData), and SaveAsPng/SaveAsJpeg write real images through System.Drawing.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, false, SurfaceFormat.Color)
        {
        }

        /// <summary>
        /// The mipMap and format arguments are ignored: this stub always keeps a single level of
        /// Color pixels, whereas XNA honours both.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            pixels = new Color[width * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        private Rectangle Bounds
        {
            get { return new Rectangle(0, 0, Width, Height); }
        }

        public void GetData<T>(T[] data) where T : struct
        {
            GetData(0, null, data, 0, data.Length);
        }

        /// <summary>Copies the pixels of rect (the whole texture for null), row by row, into data from startIndex.</summary>
        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            Rectangle r = rect ?? Bounds;
            if (r.X < 0 || r.Y < 0 || r.Width <= 0 || r.Height <= 0 || r.X + r.Width > Width || r.Y + r.Height > Height)
                throw new ArgumentException("The rectangle " + r + " is not inside the texture.", "rect");
            // The level is ignored and data is cast to Color[], so any T but Color throws
            // InvalidCastException here, while XNA accepts other element types.
            var colors = (Color[])(object)data;
            for (int i = 0; i < elementCount; i++)
                colors[startIndex + i] = pixels[(r.Y + i / r.Width) * Width + r.X + i % r.Width];
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Array.Copy((Color[])(object)data, pixels, Math.Min(data.Length, pixels.Length));
        }

        public void SaveAsPng(Stream stream, int width, int height)
        {
            Save(stream, width, height, ImageFormat.Png);
        }

        public void SaveAsJpeg(Stream stream, int width, int height)
        {
            Save(stream, width, height, ImageFormat.Jpeg);
        }

        private void Save(Stream stream, int width, int height, ImageFormat format)
        {
            using (var bitmap = new System.Drawing.Bitmap(Width, Height, PixelFormat.Format32bppArgb))
            {
                var argb = new int[pixels.Length];
                for (int i = 0; i < pixels.Length; i++)
                    argb[i] = (pixels[i].A << 24) | (pixels[i].R << 16) | (pixels[i].G << 8) | pixels[i].B;
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < Height; y++)
                    Marshal.Copy(argb, y * Width, data.Scan0 + y * data.Stride, Width);
                bitmap.UnlockBits(data);

                if (width == Width && height == Height)
                    bitmap.Save(stream, format);
                else
                    using (var scaled = new System.Drawing.Bitmap(bitmap, width, height))
                        scaled.Save(stream, format);
            }
        }
    }

    public class RenderTarget2D : Texture2D
    {
        /// <summary>
        /// Ignores the depth format, multisample count and usage, which XNA uses to set up the
        /// target.
        /// </summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat,
            DepthFormat preferredDepthFormat, int preferredMultiSampleCount, RenderTargetUsage usage)
            : base(graphicsDevice, width, height, mipMap, preferredFormat)
        {
        }
    }
}
