/*
 * Describes a slice of a byte array for native socket calls. The WSABuffer property pins the array
 * on first use and builds a pointer to the start of the slice together with its count, then reuses
 * that value on later calls; Close releases the pin. A byte array converts implicitly to a
 * TransferBuffer covering the whole array, and null stays null.
 */
using System.Runtime.InteropServices;
using Quavono.Framework.WinApi;

namespace Quavono.Framework.IO.Iocp
{
	public class TransferBuffer
	{
		private byte[] FBuffer;
		private int FOffset;
		private int FCount;
		private bool FIsAllocated;
		private GCHandle FHandle;
		private WSABuffer FWSABuffer;
		
		
		public TransferBuffer(byte[] buffer,int offset,int count)
		{
			FBuffer=buffer;
			FOffset=offset;
			FCount=count;
		}
		
		
		public TransferBuffer(byte[] buffer)
		{
			FBuffer=buffer;
			FOffset=0;
			FCount=buffer.Length;
		}
		
		
		public void Close()
		{
			if (FIsAllocated)
			{
				FHandle.Free();
				FIsAllocated=false;
			}
		}
		
		
		public bool IsAllocated
		{
			get { return FIsAllocated; }
		}
		
		
		public unsafe WSABuffer WSABuffer
		{
			get
			{
				if (!FIsAllocated)
				{
					FHandle=GCHandle.Alloc(FBuffer,GCHandleType.Pinned);
					FWSABuffer=new WSABuffer
					{
						Pointer=(byte*)FHandle.AddrOfPinnedObject()+FOffset,
						Length=FCount
					};
					FIsAllocated=true;
				}
				
				return FWSABuffer;
			}
		}
		
		
		public static implicit operator TransferBuffer(byte[] buffer)
		{
			if (buffer==null) return null;
			
			return new TransferBuffer(buffer);
		}
	}
}
