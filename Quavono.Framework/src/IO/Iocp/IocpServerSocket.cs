/*
 * Accepts TCP connections on one endpoint through an I/O completion port and hands each one to a
 * callback as an IocpSocket. The constructor creates the listening socket and registers it with
 * the pool's completion port. Listen then binds, listens, allocates one overlapped record and one
 * pinned address buffer, and posts the first AcceptEx. Complete reads both addresses from that
 * buffer, posts the next accept on the same record and buffer, and then calls the callback. A
 * failed bind or listen can be retried by a one-shot timer, and Close releases the record, the
 * buffer and the handles.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Quavono.Framework.Threading;
using Quavono.Framework.WinApi;

namespace Quavono.Framework.IO.Iocp
{
    public class IocpServerSocket : IIocpResult, IDisposable
    {
        public IocpServerSocket(IPEndPoint endpoint, ClientConnectedHandler callback)
        {
            FCompletionPort = WorkerPool.GetCompletionPort();

            FAddressFamily = endpoint.AddressFamily;
            FClientConnected = callback;
            FHandle = WSA.WSASocket(
                endpoint.AddressFamily,
                SocketType.Stream,
                ProtocolType.Tcp,
                IntPtr.Zero,
                0,
                1);
            // A failed socket creation throws a SocketException carrying the last Win32 error,
            // before anything is registered with the port.
            if (FHandle == WAPI.INVALID_HANDLE_VALUE)
            {
                throw new SocketException();
            }
            FCompletionPort.Register(FHandle);

            FEndPoint = endpoint;
            // The timer is created with no due time, so it only fires after Listen arms it
            // following a failed bind or listen.
            FRetryTimer = new Timer(RetryListen);
        }

        /// <summary>
        /// Exceptions are swallowed here because an exception escaping a finalizer would end the
        /// process.
        /// </summary>
        ~IocpServerSocket()
        {
            try
            {
                Close();
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            catch
            {
            }
            // Close has already run by this point, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        public void Close()
        {
            // Close releases resources only once: after the first call FHandle is
            // INVALID_HANDLE_VALUE, so later calls from Dispose or the finalizer do nothing.
            if (FHandle != WAPI.INVALID_HANDLE_VALUE)
            {
                FRetryTimer.Dispose();
                unsafe
                {
                    // Listen may not have succeeded yet: then nothing is allocated.
                    if (FOverlapped != null)
                        FCompletionPort.FreeOverlapped(FOverlapped);
                    // With the pointer cleared, Complete can recognise an accept that finishes
                    // after Close and return without touching the released buffer.
                    FOverlapped = null;
                }
                // The handle is only allocated once Listen has got past bind and listen.
                if (FAcceptBufferHandle.IsAllocated)
                    FAcceptBufferHandle.Free();
                WAPI.CloseHandle(FHandle);
                FHandle = WAPI.INVALID_HANDLE_VALUE;
                if (FAcceptHandle != IntPtr.Zero)
                    WAPI.CloseHandle(FAcceptHandle); // the socket made for the pending accept
            }
        }

        private ClientConnectedHandler FClientConnected;
        private AddressFamily FAddressFamily;
        private volatile CompletionPort FCompletionPort;
        private volatile IntPtr FHandle;
        private volatile IntPtr FAcceptHandle;
        private volatile Int32 FAcceptBufferLength;
        private Byte[] FAcceptBuffer;
        private unsafe Byte* FAcceptBufferPtr;
        private GCHandle FAcceptBufferHandle;
        private unsafe IocpOverlapped* FOverlapped;

        /// <summary>
        /// Copies the endpoint's sockaddr bytes into a managed array. An IPv4 sockaddr_in is 16
        /// bytes and an IPv6 sockaddr_in6 is 28 bytes.
        /// </summary>
        private Byte[] ToSocketAddress(EndPoint endPoint)
        {
            var nativeAddress = endPoint.Serialize();
            var memManagedAddress = new Byte[nativeAddress.Size];
            for (var i = 0; i < memManagedAddress.Length; i++)
            {
                memManagedAddress[i] = nativeAddress[i];
            }
            return memManagedAddress;
        }

        /// <summary>
        /// Once a bind succeeds, FBound stays true, so later retries skip straight to listen.
        /// </summary>
        private volatile Boolean FBound;
        private IPEndPoint FEndPoint;
        private Timer FRetryTimer;
        private Int32 FBackLog;

        private void Bind(IPEndPoint endPoint)
        {
            // Each half of the accept buffer gets the sockaddr size plus 16 bytes. For IPv4, 16 *
            // 2 + 32 = 64, which gives two halves of 32. For IPv6, 28 * 2 + 32 = 88, which gives
            // two halves of 44.
            if (!FBound)
            {
                // FEndpoint in the native format.
                var nativeEndpoint = ToSocketAddress(endPoint);

                // Set the size of the buffer used to receive the local and remote addresses.
                // To address IPv6, the size of the buffer should be 16 bytes longer because complex transport protocols operating
                // underneath TCP can include additional address information along with a transport address.
                FAcceptBufferLength = (nativeEndpoint.Length * 2) + 32;

                // Bind
                FBound = WSA.bind(FHandle, nativeEndpoint, nativeEndpoint.Length) == SocketError.Success;
            }
        }

        /// <summary>
        /// Runs on a timer thread and passes autoRetry as true, so another failure arms a further
        /// attempt instead of throwing.
        /// </summary>
        private void RetryListen(object state)
        {
            Console.WriteLine("RetryListen");
            Listen(FBackLog, true);
        }

        /// <summary>
        /// Returns true once the first accept is posted. It returns false when a retry has been
        /// scheduled, and throws on failure when autoRetry is false.
        /// </summary>
        public bool Listen(Int32 backlog, Boolean autoRetry)
        {
            FBackLog = backlog;

            Bind(FEndPoint);
            if (!FBound)
            {
                if (!autoRetry)
                {
                    throw new SocketException();
                }
                // Bind failed, wait and retry.
                Console.WriteLine(new SocketException());
                // The period is Infinite, so each failure arms exactly one new attempt 500 ms
                // later.
                FRetryTimer.Change(500, Timeout.Infinite);
                return false;
            }

            // Listen
            if (WSA.listen(FHandle, FBackLog) != 0)
            {
                if (!autoRetry)
                {
                    throw new SocketException();
                }
                // Listen failed, wait and retry.
                FRetryTimer.Change(500, Timeout.Infinite);
                return false;
            }

            unsafe
            {
                // Allocate an overlaped structure that will be used to store accept events.
                FOverlapped = FCompletionPort.AllocateOverlapped(this);
            }

            FAcceptBuffer = new Byte[FAcceptBufferLength];

            unsafe
            {
                // The buffer is pinned because AcceptEx writes the addresses into it
                // asynchronously, and the garbage collector must not move it meanwhile.
                FAcceptBufferHandle = GCHandle.Alloc(FAcceptBuffer, GCHandleType.Pinned);
                FAcceptBufferPtr = (Byte*)FAcceptBufferHandle.AddrOfPinnedObject();
            }

            BeginAccept();
            return true;
        }

        /// <summary>
        /// Every accept needs its own fresh socket. The shared overlapped record is zeroed before
        /// each reuse.
        /// </summary>
        private unsafe void BeginAccept()
        {
            // Create the accepting socket.
            FAcceptHandle = WSA.WSASocket(FAddressFamily, SocketType.Stream, ProtocolType.Tcp, IntPtr.Zero, 0, 1);

            // Reset the overlaped structure.
            (*FOverlapped).EventHandle = IntPtr.Zero;
            (*FOverlapped).InternalHigh = IntPtr.Zero;
            (*FOverlapped).InternalLow = IntPtr.Zero;
            (*FOverlapped).OffsetHigh = 0;
            (*FOverlapped).OffsetLow = 0;

            Int32 bytesReceived;
            // A receive length of 0 makes AcceptEx complete as soon as a connection arrives,
            // without waiting for data. The two address halves match the layout that Complete
            // later parses.
            if (!AcceptEx(FHandle, FAcceptHandle, FAcceptBufferPtr, 0, FAcceptBufferLength / 2, FAcceptBufferLength / 2, out bytesReceived, FOverlapped))
            {
                var lastError = Marshal.GetLastWin32Error();
                // ERROR_IO_PENDING means the accept is queued and its result will arrive through
                // the completion port. Any other error throws.
                if (lastError != Constants.ERROR_IO_PENDING)
                {
                    throw new SocketException(lastError);
                }
            }
        }

        private volatile WSA.AcceptExDelegate FAcceptEx;

        private object FLock = new object();

        /// <summary>
        /// AcceptEx is an extension function loaded through the socket. The double-checked lock
        /// loads it once, and the volatile field lets the unlocked read see the stored delegate.
        /// </summary>
        private WSA.AcceptExDelegate AcceptEx
        {
            get
            {
                if (FAcceptEx == null)
                {
                    lock (FLock)
                    {
                        if (FAcceptEx == null)
                        {
                            FAcceptEx = WSA.GetAcceptEx(FHandle);
                        }
                    }
                }

                return FAcceptEx;
            }
        }

        private volatile WSA.GetAcceptExSockaddrsDelegate FGetAcceptExSockaddrs;

        /// <summary>
        /// Loaded in the same way as AcceptEx, and guarded by the same lock.
        /// </summary>
        private WSA.GetAcceptExSockaddrsDelegate GetAcceptExSockaddrs
        {
            get
            {
                if (FGetAcceptExSockaddrs == null)
                {
                    lock (FLock)
                    {
                        if (FGetAcceptExSockaddrs == null)
                        {
                            FGetAcceptExSockaddrs = WSA.GetGetAcceptExSockaddrs(FHandle);
                        }
                    }
                }

                return FGetAcceptExSockaddrs;
            }
        }

        unsafe void IIocpResult.Complete(Int32 length)
        {
            if (FOverlapped == null)
                return; // the pending accept, aborted by Close
            // The accepted handle is captured before BeginAccept replaces FAcceptHandle with the
            // next socket.
            var sockethandle = FAcceptHandle;

            Byte* localSockaddr;
            Int32 localSockaddrLength;
            Byte* remoteSockaddr;
            Int32 remoteSockaddrLength;

            GetAcceptExSockaddrs(
                FAcceptBufferPtr,
                0,
                FAcceptBufferLength / 2,
                FAcceptBufferLength / 2,
                out localSockaddr,
                out localSockaddrLength,
                out remoteSockaddr,
                out remoteSockaddrLength);

            var localSocketAddress = new SocketAddress(FAddressFamily);
            var remoteSocketAddress = new SocketAddress(FAddressFamily);

            // Copying at most the smaller of the two sizes keeps a longer native sockaddr from
            // overrunning the SocketAddress.
            for (var i = 0; i < Math.Min(localSockaddrLength, localSocketAddress.Size); i++)
            {
                localSocketAddress[i] = localSockaddr[i];
            }
            for (var i = 0; i < Math.Min(remoteSockaddrLength, remoteSocketAddress.Size); i++)
            {
                remoteSocketAddress[i] = remoteSockaddr[i];
            }

            // This endpoint only supplies the address family to Create. Its loopback address and
            // port 0 do not appear in the results.
            IPEndPoint sampleIPEndPoint = new IPEndPoint(FAddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback, 0);
            var localEndpoint = (IPEndPoint)sampleIPEndPoint.Create(localSocketAddress);
            var remoteEndpoint = (IPEndPoint)sampleIPEndPoint.Create(remoteSocketAddress);

            // The next accept is posted before the callback runs, so new connections are still
            // accepted while it runs, and even if it throws.
            BeginAccept();

            FClientConnected(new IocpSocket(sockethandle, localEndpoint, remoteEndpoint));
        }

        /// <summary>
        /// Accept completions do nothing on timeout.
        /// </summary>
        void IIocpResult.Timeout()
        {
        }
    }
}
