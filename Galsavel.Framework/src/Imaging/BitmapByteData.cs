/*
 * Copies a bitmap's locked pixel memory into a managed byte array and back. Lock copies pixels in
 * for ReadOnly or ReadWrite, and Unlock copies the array back for WriteOnly or ReadWrite. Dispose
 * calls Unlock, so a using block brackets an edit. Rows in the array are laid out with the locked
 * data's stride.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Galsavel.Framework.Imaging
{
	public class BitmapByteData : IDisposable
	{
		private Bitmap bitmap;
		private BitmapData data;

		private byte[] bytes;
		private int bitsPerPixel;

		private bool locked;
		private ImageLockMode lockMode;
		
		public BitmapByteData(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public BitmapByteData(Bitmap bitmap, ImageLockMode flags, PixelFormat format)
			: this(bitmap)
		{
			Lock(flags, format);
		}

		public virtual void Lock(ImageLockMode flags, PixelFormat format)
		{
			lockMode = flags;

			data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), lockMode, format);
			locked = true;

			bitsPerPixel = Image.GetPixelFormatSize(data.PixelFormat);

			// Using the stride covers row padding. A 3-pixel-wide 24bpp row needs 9 bytes but has
			// a stride of 12, so 2 rows make 24 bytes.
			bytes = new byte[data.Height * data.Stride];

			// For WriteOnly the array stays zero-filled, and every byte of it is written back on
			// Unlock.
			if (lockMode == ImageLockMode.ReadOnly || lockMode == ImageLockMode.ReadWrite)
			{
				GetData();
			}
		}

		protected virtual void GetData()
		{
			Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
		}

		public virtual void Unlock()
		{
			// This guard lets Unlock and Dispose run more than once.
			if (!locked) { return; }

			// Under ReadOnly, changes made to Bytes are dropped when unlocking.
			if (lockMode == ImageLockMode.WriteOnly || lockMode == ImageLockMode.ReadWrite)
			{
				SetData();
			}

			bitmap.UnlockBits(data);
			locked = false;
		}

		protected virtual void SetData()
		{
			Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
		}

		public virtual void Dispose()
		{
			Unlock();
		}

		//-------
		// Props
		//-------

		public int BitsPerPixel
		{
			get { return bitsPerPixel; }
		}

		public ImageLockMode LockMode
		{
			get { return lockMode; }
		}

		public bool Locked
		{
			get { return locked; }
		}

		public byte[] Bytes
		{
			get { return bytes; }
		}

		/// <summary>
		/// These properties read and write the BitmapData from the last Lock and are only valid
		/// after Lock has run.
		/// </summary>
		public int Height
		{
			get { return data.Height; }
			set { data.Height = value; }
		}

		public int Width
		{
			get { return data.Width; }
			set { data.Width = value; }
		}

		public PixelFormat PixelFormat
		{
			get { return data.PixelFormat; }
			set { data.PixelFormat = value; }
		}

		public int Reserved
		{
			get { return data.Reserved; }
			set { data.Reserved = value; }
		}

		public IntPtr Scan0
		{
			get { return data.Scan0; }
			set { data.Scan0 = value; }
		}

		public int Stride
		{
			get { return data.Stride; }
			set { data.Stride = value; }
		}
	}
}
