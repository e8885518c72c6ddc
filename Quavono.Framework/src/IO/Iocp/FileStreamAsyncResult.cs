/*
 * Tracks one asynchronous native file operation. It pins a NativeOverlapped so native code can
 * take its address, aligns the I/O buffer, and reports the outcome by invoking the callback from
 * either Complete or Timeout. Callers get results only through that callback, since
 * AsyncWaitHandle throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Quavono.Framework.IO.Iocp
{
    class FileStreamAsyncResult : IAsyncResult, IDisposable, IIocpResult
    {
        volatile AsyncCallback FCallback;
        volatile object FAsyncState;
        volatile bool FCompleted;
        volatile bool FTimedout;
        volatile bool FDidAlign;
        int FLength;
        GCHandle FNativeOverlappedHandle;
        AlignedBuffer FBuffer;
        internal volatile TimeoutItem TimeoutItem;

        public FileStreamAsyncResult(NativeOverlapped overlapped, AlignedBuffer buffer, AsyncCallback callback, object state)
        {
            // Pinning boxes a copy of the struct, so Overlapped points at that pinned copy rather
            // than the caller's variable; the pin lasts until Dispose.
            FNativeOverlappedHandle = GCHandle.Alloc(overlapped, GCHandleType.Pinned);
            FBuffer = buffer;
            // Dispose releases the alignment when Align returned true here or when the buffer has
            // AutoRelease set.
            FDidAlign = FBuffer.Align(true);
            FCallback = callback;
            FAsyncState = state;
        }

        public void Dispose()
        {
            // Free throws if the handle was already freed, so Dispose must run only once.
            FNativeOverlappedHandle.Free();
            if (FDidAlign || FBuffer.AutoRelease)
            {
                FBuffer.ReleaseAlignment();
            }
        }

        public unsafe byte* Buffer { get { return FBuffer.BufferPtr; } }

        public unsafe NativeOverlapped* Overlapped { get { return (NativeOverlapped*)FNativeOverlappedHandle.AddrOfPinnedObject(); } }

        public object AsyncState
        {
            get { return FAsyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { throw new NotSupportedException("Waithandle not supported, use callback"); }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return FCompleted; }
        }

        public bool Timedout
        {
            get { return FTimedout; }
        }

        public int Length { get { return FLength; } }

        /// <summary>
        /// TimeoutItem must be assigned before this runs, because it is cancelled unconditionally;
        /// Length is set before IsCompleted turns true and before the callback fires.
        /// </summary>
        public void Complete(int length)
        {
            TimeoutItem.Cancel();
            FLength = length;
            FCompleted = true;
            if (FCallback != null)
            {
                FCallback(this);
            }
        }

        public void Timeout()
        {
            FCompleted = true;
            FTimedout = true;
            if (FCallback != null)
            {
                FCallback(this);
            }
        }
    }
}
