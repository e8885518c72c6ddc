/*
 * Keeps a byte array with alignment bytes of slack, so that a window of Length bytes starting at
 * Offset can begin on an address that is a multiple of the alignment. Align pins the array and
 * computes that offset. While the array is pinned, BufferPtr and Expand use the handle, and
 * ReleaseAlignment unpins it. Callers must read and write through Buffer starting at Offset, not
 * at zero.
 */
using System;
using System.Runtime.InteropServices;


namespace Quavono.Framework.IO
{
	public class AlignedBuffer
	{
		private byte[] FBuffer;
		private int FAlignment;
		private int FOffset;
		private int FLength;
		private GCHandle FHandle;
		private bool FAligned;
		private bool FAutoRelease;
		
		
		public AlignedBuffer(int length,int alignment,bool autoRelease=false)
		{
			FLength=length;
			FAlignment=alignment;
			
			FBuffer=new byte[FLength+FAlignment];

			FAutoRelease=autoRelease;
		}
		
		
		public unsafe bool Align(bool moveData)
		{
			if (!FAligned)
			{
				FHandle=GCHandle.Alloc(FBuffer,GCHandleType.Pinned);
			
				long ptr=FHandle.AddrOfPinnedObject().ToInt64();
				int originalOffset=FOffset;
				
				if (ptr%FAlignment==0)
				{
					FOffset=0;
				}
				else
				{
					// Example: with alignment 16 and an address whose remainder is 12, the offset
					// is 4, so Buffer[Offset] lands on a multiple of 16; the extra alignment bytes
					// guarantee that the window still fits.
					FOffset=(int)(FAlignment-(ptr%FAlignment));
				}

				if (moveData && FOffset!=originalOffset)
				{
					System.Buffer.BlockCopy(FBuffer,originalOffset,FBuffer,FOffset,FLength);
				}

				FAligned=true;
				return true;
			}
			
			return false;
		}
		
		
		public void ReleaseAlignment()
		{
			FHandle.Free();
			FAligned=false;
		}
		
		
		/// <summary>
		/// Points at the start of the pinned array, not at Offset, and needs the handle that Align
		/// allocates.
		/// </summary>
		public unsafe byte* BufferPtr
		{
			get { return (byte*)FHandle.AddrOfPinnedObject(); }
		}

		
		public byte[] Buffer
		{
			get { return FBuffer; }
		}
		
		
		public int Offset
		{
			get { return FOffset; }
		}
		
		
		public int Length
		{
			get { return FLength; }
		}
		

		public void Expand(int newLength,int copyLength)
		{
			if (newLength<=FLength) throw new ArgumentException("newLength must be greater than Length");
			
			if (FAligned)
			{
				FHandle.Free();
				
				byte[] newBuffer=new byte[newLength+FAlignment];
				FHandle=GCHandle.Alloc(newBuffer,GCHandleType.Pinned);
			
				long ptr=FHandle.AddrOfPinnedObject().ToInt64();
				int newOffset=0;
				
				if (ptr%FAlignment!=0)
				{
					newOffset=(int)(FAlignment-(ptr%FAlignment));
				}
				
				System.Buffer.BlockCopy(FBuffer,FOffset,newBuffer,newOffset,copyLength);
				
				FBuffer=newBuffer;
				FOffset=newOffset;
				FLength=newLength;
			}
			else
			{
				byte[] newBuffer=new byte[newLength+FAlignment];
				
				System.Buffer.BlockCopy(FBuffer,FOffset,newBuffer,0,copyLength);
				
				FBuffer=newBuffer;
				FOffset=0;
				FLength=newLength;
			}
		}
		

		public bool AutoRelease
		{
			get { return FAutoRelease; }
		}
	}
}
