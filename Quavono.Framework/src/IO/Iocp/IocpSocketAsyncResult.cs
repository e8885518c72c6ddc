/*
 * Represents one overlapped socket operation on a Windows I/O completion port and also serves as
 * its IAsyncResult. A Begin* call stores the callback and state, takes an overlapped structure
 * from the CompletionPort, registers a 60-second timeout and issues the native call; reads and
 * writes also pin an array of WSABuffer descriptors built from the TransferBuffers. When the
 * operation finishes, Complete records the byte count, cancels the timeout, releases the buffers
 * and invokes the callback, which then calls the matching End* to get the outcome and return the
 * overlapped. Free clears the per-operation fields before the object is reused.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Quavono.Framework.WinApi;
using Quavono.Framework.Collections;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace Quavono.Framework.IO.Iocp
{
    internal unsafe class IocpSocketAsyncResult : IIocpResult, IAsyncResult, IPoolableObject, IDisposable
    {        
        private IntPtr FHandle;
        private TransferBuffer[] FTransferBuffers;
        
        /// <summary>
        /// The address of the pinned FWSABuffers array that WSARecv and WSASend receive; it is
        /// non-null exactly while FWSABuffersHandle is allocated.
        /// </summary>
        private volatile WSABuffer* FWSABuffersPtr = null;
        private WSABuffer[] FWSABuffers;
        private GCHandle FWSABuffersHandle;
        
        /// <summary>
        /// Taken from the completion port by AllocateOverlapped and held until an End* call, or a
        /// failed Begin*, returns it.
        /// </summary>
        private IocpOverlapped* FOverlapped = null;
        private volatile CompletionPort FCompletionPort;
        
        private volatile AsyncCallback FCallback;
        private volatile object FState;
               
        private int FLength;
        private volatile bool FCompleted;
        /// <summary>
        /// Set by Timeout so that the End* call throws TimeoutException instead of reading the
        /// overlapped result.
        /// </summary>
        private volatile bool FTimedout;
        private object FLock = new object();
        /// <summary>
        /// The ConnectEx function pointer, looked up on first use and then cached for this object.
        /// </summary>
        private volatile WSA.ConnectExDelegate FConnectEx;
        private volatile TimeoutItem FTimeoutItem;
        private int FIndex;

        public IocpSocketAsyncResult(int index, CompletionPort cport, IntPtr handle)
        {
            FIndex = index;
            FCompletionPort = cport;
            FHandle = handle;
        }

        /// <summary>
        /// Only reports leaks: it writes a message for a transfer buffer, pinned descriptor array
        /// or overlapped that is still allocated, and frees nothing.
        /// </summary>
        ~IocpSocketAsyncResult()
        {
            if (FTransferBuffers != null)
            {
                for (int j = 0; j < FTransferBuffers.Length; j++)
                {
                    if (FTransferBuffers[j].IsAllocated)
                    {
                        Console.WriteLine("buffer not deallocated");
                        break;
                    }
                }
            }
            if ((IntPtr)FWSABuffersPtr != IntPtr.Zero)
            {
                Console.WriteLine("buffer array not deallocated");
            }

            if ((IntPtr)FOverlapped != IntPtr.Zero)
            {
                Console.WriteLine("Overlapped not deallocated");
            }
        }

        #region IPoolableObject Members

        /// <summary>
        /// Empty, because native resources are released by Complete and the End* calls, not by
        /// disposal.
        /// </summary>
        public void Dispose()
        {           
        }

        #endregion       

        #region Memory management

        private void AllocateOverlapped()
        {
            FCompleted = false; // before the operation starts: it may complete before Begin* ends
            // An overlapped still held from an earlier operation is reused instead of being
            // allocated again.
            if ((IntPtr)FOverlapped == IntPtr.Zero)
            {
                FOverlapped = FCompletionPort.AllocateOverlapped(this);
            }
        }

        /// <summary>
        /// Closes every TransferBuffer and unpins the descriptor array; the null check on
        /// FWSABuffersPtr keeps a second call from freeing the GCHandle twice.
        /// </summary>
        private void DeallocateBuffer()
        {            
            if (FTransferBuffers != null)
            {
                for (int j = 0; j < FTransferBuffers.Length; j++)
                {
                    FTransferBuffers[j].Close();
                }
            }
            if ((IntPtr)FWSABuffersPtr != IntPtr.Zero)
            {
                FWSABuffersHandle.Free();
                FWSABuffersPtr = null;
            }
        }

        /// <summary>
        /// A second release only logs a message and a stack trace instead of throwing, so
        /// mismatched End* calls show up in the console.
        /// </summary>
        private void DeallocateOverlapped()
        {
            if ((IntPtr)FOverlapped != IntPtr.Zero)
            {
                FCompletionPort.FreeOverlapped(FOverlapped);
                FOverlapped = null;
            }
            else
            {
                Console.WriteLine("Attempt to deallocate overlapped again");
                Console.WriteLine(new System.Diagnostics.StackTrace());
            }
        }

        #endregion

        #region Async methods

        /// <summary>
        /// The descriptors are copied into a managed array and pinned because the native call keeps
        /// using their address until the operation completes.
        /// </summary>
        public void BeginRead(TransferBuffer[] buffers, AsyncCallback callback, object state)
        {
            FTransferBuffers = buffers;
            FWSABuffers = new WSABuffer[FTransferBuffers.Length];
            for (int j = 0; j < FTransferBuffers.Length; j++)
            {
                FWSABuffers[j] = FTransferBuffers[j].WSABuffer;
            }
            FWSABuffersHandle = GCHandle.Alloc(FWSABuffers, GCHandleType.Pinned);
            FWSABuffersPtr = (Quavono.Framework.WinApi.WSABuffer*)FWSABuffersHandle.AddrOfPinnedObject();

            this.FCallback = callback;
            this.FState = state;

            // The overlapped and timeout must exist before WSARecv starts, because the completion
            // can arrive on a port thread before this method returns.
            AllocateOverlapped();
            FTimeoutItem = FCompletionPort.RegisterTimeout(this, 60 * 1000); //60 sec timeout, before the operation can complete

            // count is not read afterwards; the byte total arrives through Complete.
            int count; SocketFlags flags = SocketFlags.None;

            // A non-zero result with ERROR_IO_PENDING means the receive is under way. Any other
            // error means no completion will be posted, so the timeout, buffers and overlapped are
            // released here before throwing.
            if (WSA.WSARecv(FHandle, FWSABuffersPtr, FWSABuffers.Length, out count, ref flags, FOverlapped, IntPtr.Zero) != 0)
            {
                int err = Marshal.GetLastWin32Error();
                if (err != Constants.ERROR_IO_PENDING)
                {
                    FTimeoutItem.Cancel();
                    DeallocateBuffer();
                    DeallocateOverlapped();

                    throw new SocketException(err);
                }
            }
        }

        /// <summary>
        /// Mirrors BeginRead using WSASend, with the same pinning, timeout and failure handling.
        /// </summary>
        public void BeginWrite(TransferBuffer[] buffers, AsyncCallback callback, object state)
        {
            FTransferBuffers = buffers;
            FWSABuffers = new WSABuffer[FTransferBuffers.Length];
            for (int j = 0; j < FTransferBuffers.Length; j++)
            {
                FWSABuffers[j] = FTransferBuffers[j].WSABuffer;
            }
            FWSABuffersHandle = GCHandle.Alloc(FWSABuffers, GCHandleType.Pinned);
            FWSABuffersPtr = (Quavono.Framework.WinApi.WSABuffer*)FWSABuffersHandle.AddrOfPinnedObject();

            this.FCallback = callback;
            this.FState = state;

            AllocateOverlapped();
            FTimeoutItem = FCompletionPort.RegisterTimeout(this, 60 * 1000); //60 sec timeout, before the operation can complete

            int count; SocketFlags flags = SocketFlags.None;

            if (WSA.WSASend(FHandle, FWSABuffersPtr, FWSABuffers.Length, out count, flags, FOverlapped, IntPtr.Zero) != 0)
            {
                int err = Marshal.GetLastWin32Error();
                if (err != Constants.ERROR_IO_PENDING)
                {
                    FTimeoutItem.Cancel();
                    DeallocateBuffer();
                    DeallocateOverlapped();

                    throw new SocketException(err);
                }
            }
        }

        /// <summary>
        /// Double-checked lookup: the unlocked test skips the lock once the pointer is cached, and
        /// the second test under FLock keeps two threads from both fetching it.
        /// </summary>
        private WSA.ConnectExDelegate ConnectEx
        {
            get
            {
                if (FConnectEx == null)
                {
                    bool locked = false;
                    try
                    {
                        // locked records whether the lock was actually taken, so the finally block
                        // exits only a monitor this thread holds.
                        MonitorEx.Enter(FLock, ref locked);
                        if (FConnectEx == null)
                        {
                            FConnectEx = WSA.GetConnectEx(FHandle);
                        }
                    }
                    finally
                    {
                        if (locked)
                            Monitor.Exit(FLock);
                    }
                }
                return FConnectEx;
            }
        }

        /// <summary>
        /// A connect pins no buffers, so a failure releases only the timeout and the overlapped.
        /// </summary>
        public void BeginConnect(IPEndPoint endpoint, AsyncCallback callback, object state)
        {
            this.FCallback = callback;
            this.FState = state;

            int sent = 0;

            // ConnectEx requires a bound socket, so the socket is first bound to the wildcard
            // address of the endpoint's family with port 0, and the system picks the local port.
            if (endpoint.AddressFamily == AddressFamily.InterNetwork)
                this.Bind(new IPEndPoint(IPAddress.Any, 0));
            else
                this.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));

            AllocateOverlapped();
            FTimeoutItem = FCompletionPort.RegisterTimeout(this, 60 * 1000); //60 sec timeout, before the operation can complete

            byte[] address = ToSocketAddress(endpoint);
            // No data is sent with the connect; the send buffer is a null pointer with length 0.
            if (!ConnectEx(FHandle, address, address.Length, IntPtr.Zero, 0, ref sent, FOverlapped))
            {
                int err = Marshal.GetLastWin32Error();
                if (err != Constants.ERROR_IO_PENDING)
                {
                    FTimeoutItem.Cancel();
                    DeallocateOverlapped();
                    throw new SocketException(err);
                }
            }
        }

        private void Bind(IPEndPoint endPoint)
        {
            byte[] bytes = this.ToSocketAddress(endPoint);
            if (WSA.bind(this.FHandle, bytes, bytes.Length) != 0)
            {
                throw new SocketException();
            }
        }

        public void BeginDisconnect(AsyncCallback callback, object state)
        {
            this.FCallback = callback;
            this.FState = state;

            AllocateOverlapped();
            FTimeoutItem = FCompletionPort.RegisterTimeout(this, 60 * 1000); //60 sec timeout, before the operation can complete

            if (WSA.DisconnectEx(FHandle, FOverlapped, 0, 0) != 0)
            {
                int err = Marshal.GetLastWin32Error();
                if (err != Constants.ERROR_IO_PENDING)
                {
                    FTimeoutItem.Cancel();
                    DeallocateOverlapped();
                    throw new SocketException(err);
                }
            }
        }
        #endregion

        /// <summary>
        /// Serializes the endpoint into the raw sockaddr bytes that bind and ConnectEx take.
        /// </summary>
        private byte[] ToSocketAddress(EndPoint endPoint)
        {
            SocketAddress socketAddress = endPoint.Serialize();
            byte[] array = new byte[socketAddress.Size];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = socketAddress[i];
            }
            return array;
        }

        /// <summary>
        /// Runs when the operation finishes, including one cancelled by Timeout. It stops the timer
        /// before the callback runs and frees the buffers, but keeps the overlapped for the End*
        /// call.
        /// </summary>
        public void Complete(int length)
        {
            if (FTimeoutItem != null)
                FTimeoutItem.Cancel();
            // Stored so that EndRead can return it.
            FLength = length;
            FCompleted = true;
            DeallocateBuffer();
            if (FCallback != null)
                FCallback(this);
        }

        /// <summary>
        /// Acts only while a timeout item and an overlapped are both present. FOverlapped is copied
        /// first so that a concurrent release cannot change it between the check and CancelIoEx.
        /// </summary>
        public void Timeout()
        {
            IocpOverlapped* overlapped = FOverlapped;
            if (FTimeoutItem != null && overlapped != null)
            {
                // The operation is cancelled and still ends through Complete, which frees its
                // buffers and calls back once; the End call then throws the TimeoutException.
                FTimedout = true;
                WAPI.CancelIoEx(FHandle, overlapped);
            }
        }

        #region IAsyncResult Members

        public object AsyncState
        {
            get { return FState; }
        }

        /// <summary>
        /// Not supported, Waithandle are not used with async IO servers
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get { throw new NotSupportedException("Waithandle not supported, use callback"); }
        }


        /// <summary>
        /// Reported as false because the outcome is delivered only through Complete and the
        /// callback.
        /// </summary>
        public bool CompletedSynchronously
        {
            get { return false; }
        }

        /// <summary>
        /// Reset by AllocateOverlapped when each operation starts and set by Complete.
        /// </summary>
        public bool IsCompleted
        {
            get { return FCompleted; }
        }

        #endregion

        #region Async end-calls

        /// <summary>
        /// Must be called once after each completed read, because it returns the overlapped to the
        /// port. A timed-out read throws TimeoutException and a failed one throws SocketException;
        /// otherwise it returns the count stored by Complete, where 0 means the peer closed the
        /// stream.
        /// </summary>
        public int EndRead()
        {
            if (FTimedout)
            {
                DeallocateOverlapped();
                throw new TimeoutException();
            }            

            int transferred; SocketFlags flags;
            // wait is false because the operation has already completed, so the call only checks
            // its final status.
            if (!WSA.WSAGetOverlappedResult(FHandle, FOverlapped, out transferred, false, out flags))
            {
                DeallocateOverlapped();
                throw new SocketException();
            }

            DeallocateOverlapped();
            return FLength;
        }

        /// <summary>
        /// Same checks as EndRead, for a send; no count is returned.
        /// </summary>
        public void EndWrite()
        {
            if (FTimedout)
            {
                DeallocateOverlapped();
                throw new TimeoutException();
            }    

            int transferred; SocketFlags flags;
            if (!WSA.WSAGetOverlappedResult(FHandle, FOverlapped, out transferred, false, out flags))
            {
                DeallocateOverlapped();
                throw new SocketException();
            }

            DeallocateOverlapped();
        }

        /// <summary>
        /// Same checks as EndRead, for a connect.
        /// </summary>
        public void EndConnect()
        {
            if (FTimedout)
            {
                DeallocateOverlapped();
                throw new TimeoutException();
            }

            int transferred; SocketFlags flags;
            if (!WSA.WSAGetOverlappedResult(FHandle, FOverlapped, out transferred, false, out flags))
            {
                DeallocateOverlapped();
                throw new SocketException();
            }

            DeallocateOverlapped();
        }

        /// <summary>
        /// Same checks as EndRead, for a disconnect.
        /// </summary>
        public void EndDisconnect()
        {
            if (FTimedout)
            {
                DeallocateOverlapped();
                throw new TimeoutException();
            }

            int transferred; SocketFlags flags;
            if (!WSA.WSAGetOverlappedResult(FHandle, FOverlapped, out transferred, false, out flags))
            {
                DeallocateOverlapped();
                throw new SocketException();
            }

            DeallocateOverlapped();
        }
        #endregion

        /// <summary>
        /// Clears the timeout flag, timeout item and length so that the next operation on this
        /// object does not see stale values; buffers and overlapped are expected to be released
        /// already.
        /// </summary>
        public void Free()
        {
            FTimedout = false;
            FTimeoutItem = null;
            FLength = 0;
        }

        public int Index
        {
            get { return FIndex; }
        }
    }
}
