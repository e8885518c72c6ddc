using System;
using System.ComponentModel;
using Quavono.Framework.Collections;
using Quavono.Framework.Threading;
using Quavono.Framework.WinApi;

namespace Quavono.Framework.IO.Iocp
{
    /// <summary>
    /// An I/O completion port. Sockets are registered with it; each overlapped operation gets an
    /// OVERLAPPED from a pool of holders, found again through its ResultIndex when the operation
    /// completes. Queued tasks travel through the port as completions without an OVERLAPPED, their
    /// task number as completion key.
    /// </summary>
    public unsafe class CompletionPort
    {
        private IntPtr FHandle;
        private ObjectPool<IocpOverlappedHolder> FHolders;

        public CompletionPort()
        {
            FHandle = WAPI.CreateIoCompletionPort(WAPI.INVALID_HANDLE_VALUE, IntPtr.Zero, IntPtr.Zero, 0);
            if (FHandle == IntPtr.Zero)
            {
                throw new Win32Exception();
            }
            FHolders = new ObjectPool<IocpOverlappedHolder>(100, CreateHolder);
        }

        private static IocpOverlappedHolder CreateHolder(int index)
        {
            return new IocpOverlappedHolder(index);
        }

        public void Register(IntPtr handle)
        {
            if (WAPI.CreateIoCompletionPort(handle, FHandle, IntPtr.Zero, 0) == IntPtr.Zero)
            {
                throw new Win32Exception();
            }
        }

        public IocpOverlapped* AllocateOverlapped(IIocpResult result)
        {
            IocpOverlappedHolder holder = FHolders.AllocateObject();
            holder.Set(result);
            return holder.Overlapped;
        }

        public void FreeOverlapped(IocpOverlapped* overlapped)
        {
            FHolders.Free(FHolders.GetObject(overlapped->ResultIndex));
        }

        public TimeoutItem RegisterTimeout(IIocpResult result, int milliseconds)
        {
            return new TimeoutItem(result, milliseconds);
        }

        public void QueueTask(IntPtr task)
        {
            if (!WAPI.PostQueuedCompletionStatus(FHandle, 0, task, null))
            {
                throw new Win32Exception();
            }
        }

        /// <summary>
        /// Waits up to the given time (-1: without end) for one completion and handles it; a failed
        /// operation completes too, its End call reads the error. False when nothing came.
        /// </summary>
        public bool TryProcess(int milliseconds)
        {
            int length;
            IntPtr key;
            IocpOverlapped* overlapped;
            bool success = WAPI.GetQueuedCompletionStatus(FHandle, out length, out key, out overlapped, milliseconds);
            if (overlapped != null)
            {
                FHolders.GetObject(overlapped->ResultIndex).Complete(length);
            }
            else if (success)
            {
                WorkerPool.ProcessTask(key);
            }
            return overlapped != null || success;
        }
    }
}
