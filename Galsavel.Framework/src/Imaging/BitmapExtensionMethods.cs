/*
 * Extension methods on Bitmap that pass PNG and GIF saving to ImageHelper, and build a
 * BitmapByteData from the bitmap with the given lock mode and pixel format.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Galsavel.Framework.Imaging
{
    public static class BitmapExtensionMethods
    {
        public static void SaveAsPng(this Bitmap bitmap, string fileName)
        {
            ImageHelper.SaveAsPng(bitmap, fileName);
        }

        public static void SaveAsGif(this Bitmap bitmap, string fileName)
        {
            ImageHelper.SaveAsGif(bitmap, fileName);
        }

        public static BitmapByteData GetData(this Bitmap bitmap, ImageLockMode lockMode, PixelFormat pixelFormat)
        {
            return new BitmapByteData(bitmap, lockMode, pixelFormat);
        }
    }
}
