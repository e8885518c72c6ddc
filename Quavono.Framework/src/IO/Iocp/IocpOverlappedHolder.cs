/*
 * Owns one pinned IocpOverlapped structure tagged with the holder's pool index, and hands out a
 * raw pointer to it for native IO calls. Complete and Timeout forward to whichever IIocpResult was
 * last passed to Set, so Set must come first.
 */
using System;
using Quavono.Framework;
using System.Runtime.InteropServices;
using Quavono.Framework.Collections;

namespace Quavono.Framework.IO.Iocp
{
    public class IocpOverlappedHolder : IPoolableObject
    {
        private IocpOverlapped FOverlapped;
        private GCHandle FOverlappedHandle;
        private unsafe IocpOverlapped* FOverlappedPtr;
        private IIocpResult FResult;
        private volatile int FIndex;


        public unsafe IocpOverlappedHolder(int index)
        {
            FIndex = index;
            FOverlapped = new IocpOverlapped();
            FOverlapped.InternalHigh = IntPtr.Zero;
            FOverlapped.InternalLow = IntPtr.Zero;
            FOverlapped.OffsetHigh = 0;
            FOverlapped.OffsetLow = 0;
            FOverlapped.EventHandle = IntPtr.Zero;
            // The structure carries the holder's index in ResultIndex, the same value that Index
            // returns.
            FOverlapped.ResultIndex = index;
            // Pinning stops the garbage collector from moving the structure, so the pointer taken
            // next stays valid while the handle is allocated.
            FOverlappedHandle = GCHandle.Alloc(FOverlapped, GCHandleType.Pinned);
            FOverlappedPtr = (IocpOverlapped*)FOverlappedHandle.AddrOfPinnedObject().ToPointer();
        }

        public void Set(IIocpResult result)
        {
            FResult = result;
        }


        public void Complete(int length) 
        {
            FResult.Complete(length);
        }

        public void Timeout()
        {
            FResult.Timeout();
        }

        public void Free()
        {
        }

        public unsafe IocpOverlapped* Overlapped
        {
            get
            {
                return FOverlappedPtr; 
            }
        }

        public int Index
        {
            get 
            {
                return FIndex;
            }
        }
    }
}
