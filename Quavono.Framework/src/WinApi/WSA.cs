/*
 * Gives overlapped Winsock access. The static constructor calls WSAStartup before any member is
 * used, and the DllImports declare socket creation, bind, listen, WSARecv, WSASend and the
 * overlapped-result query. The Mswsock functions AcceptEx, GetAcceptExSockaddrs, ConnectEx and
 * DisconnectEx are fetched per socket through WSAIoctl and turned into delegates. The accept,
 * connect and disconnect wrappers pass each failure through KeepLastError, so the Winsock error
 * can still be read after the call.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Quavono.Framework.IO.Iocp;

namespace Quavono.Framework.WinApi
{
    /// <summary>
    /// ws2_32: overlapped sockets, and the Mswsock extension functions fetched with WSAIoctl.
    /// </summary>
    public static unsafe class WSA
    {
        /// <summary>
        /// The WSAIoctl control code that asks for an extension function pointer; unchecked lets a
        /// hex literal with the high bit set fit in an int.
        /// </summary>
        private const int SIO_GET_EXTENSION_FUNCTION_POINTER = unchecked((int)0xC8000006);
        /// <summary>
        /// WSAIoctl uses these GUIDs to pick which extension function to return.
        /// </summary>
        private static readonly Guid WSAID_ACCEPTEX = new Guid("b5367df1-cbac-11cf-95ca-00805f48a192");
        private static readonly Guid WSAID_GETACCEPTEXSOCKADDRS = new Guid("b5367df2-cbac-11cf-95ca-00805f48a192");
        private static readonly Guid WSAID_CONNECTEX = new Guid("25a207b9-ddf3-4660-8ee9-76e58c74063e");
        private static readonly Guid WSAID_DISCONNECTEX = new Guid("7fda2e11-8630-436f-a031-f536a6eec157");

        static WSA()
        {
            // Room for the WSADATA structure that WSAStartup fills in.
            byte[] data = new byte[512];
            // 0x0202 asks for Winsock 2.2, with the major version in the low byte and the minor in
            // the high byte. A failure aborts the type initializer, so every later use of WSA
            // throws a TypeInitializationException.
            int error = WSAStartup(0x0202, data);
            if (error != 0)
            {
                throw new SocketException(error);
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        public delegate bool AcceptExDelegate(IntPtr listenSocket, IntPtr acceptSocket, byte* outputBuffer, int receiveDataLength, int localAddressLength, int remoteAddressLength, out int bytesReceived, IocpOverlapped* overlapped);

        /// <summary>
        /// No SetLastError: this call returns nothing and only parses the buffer that AcceptEx
        /// filled.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void GetAcceptExSockaddrsDelegate(byte* outputBuffer, int receiveDataLength, int localAddressLength, int remoteAddressLength, out byte* localSockaddr, out int localSockaddrLength, out byte* remoteSockaddr, out int remoteSockaddrLength);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        public delegate bool ConnectExDelegate(IntPtr socket, byte[] socketAddress, int socketAddressLength, IntPtr sendBuffer, int sendDataLength, ref int bytesSent, IocpOverlapped* overlapped);

        /// <summary>
        /// Private because only DisconnectEx below calls it, and it is looked up again on each
        /// call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool DisconnectExDelegate(IntPtr socket, IocpOverlapped* overlapped, int flags, int reserved);

        [DllImport("ws2_32.dll", SetLastError = true)]
        private static extern int WSAStartup(short versionRequested, byte[] data);

        [DllImport("ws2_32.dll", SetLastError = true, EntryPoint = "WSASocketW")]
        public static extern IntPtr WSASocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, IntPtr protocolInfo, int group, int flags);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern SocketError bind(IntPtr socket, byte[] socketAddress, int socketAddressLength);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int listen(IntPtr socket, int backlog);

        /// <summary>
        /// Returns 0 when the receive finishes at once, or SOCKET_ERROR with WSA_IO_PENDING (997)
        /// as the last error while it runs on; on a socket tied to a completion port, the
        /// completion still arrives through the port.
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSARecv(IntPtr socket, WSABuffer* buffers, int bufferCount, out int bytesReceived, ref SocketFlags flags, IocpOverlapped* overlapped, IntPtr completionRoutine);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern int WSASend(IntPtr socket, WSABuffer* buffers, int bufferCount, out int bytesSent, SocketFlags flags, IocpOverlapped* overlapped, IntPtr completionRoutine);

        [DllImport("ws2_32.dll", SetLastError = true)]
        public static extern bool WSAGetOverlappedResult(IntPtr socket, IocpOverlapped* overlapped, out int bytesTransferred, bool wait, out SocketFlags flags);

        /// <summary>
        /// Declared with one Guid in and one pointer out, a shape that fits only the extension
        /// lookup.
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        private static extern int WSAIoctl(IntPtr socket, int ioControlCode, ref Guid inBuffer, int inBufferSize, out IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped, IntPtr completionRoutine);

        private static T GetExtension<T>(IntPtr socket, Guid id)
        {
            IntPtr function;
            int returned;
            // 16 is the size of a Guid in bytes; IntPtr.Size gives 4 or 8 bytes for the returned
            // pointer, depending on the process's bitness.
            if (WSAIoctl(socket, SIO_GET_EXTENSION_FUNCTION_POINTER, ref id, 16, out function, IntPtr.Size, out returned, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new SocketException(Marshal.GetLastWin32Error());
            }
            // The cast goes through object because a Delegate can't be cast directly to an
            // unconstrained generic T.
            return (T)(object)Marshal.GetDelegateForFunctionPointer(function, typeof(T));
        }

        [DllImport("ws2_32.dll")]
        private static extern int WSAGetLastError();

        [DllImport("ws2_32.dll", SetLastError = true)]
        private static extern void WSASetLastError(int error);

        /// <summary>
        /// Hands a failed extension call's error on to Marshal.GetLastWin32Error: Mono ignores
        /// SetLastError on delegates.
        /// </summary>
        private static bool KeepLastError(bool success)
        {
            if (!success)
            {
                // WSAGetLastError is imported without SetLastError, so reading the error doesn't
                // overwrite it. Storing it again through an import marked SetLastError makes the
                // runtime save it where Marshal.GetLastWin32Error looks.
                WSASetLastError(WSAGetLastError());
            }
            return success;
        }

        public static AcceptExDelegate GetAcceptEx(IntPtr socket)
        {
            AcceptExDelegate acceptEx = GetExtension<AcceptExDelegate>(socket, WSAID_ACCEPTEX);
            // The wrapper closes over the fetched pointer, so one lookup per socket serves every
            // call made through the returned delegate.
            return (IntPtr listenSocket, IntPtr acceptSocket, byte* outputBuffer, int receiveDataLength, int localAddressLength, int remoteAddressLength, out int bytesReceived, IocpOverlapped* overlapped) =>
                KeepLastError(acceptEx(listenSocket, acceptSocket, outputBuffer, receiveDataLength, localAddressLength, remoteAddressLength, out bytesReceived, overlapped));
        }

        public static GetAcceptExSockaddrsDelegate GetGetAcceptExSockaddrs(IntPtr socket)
        {
            return GetExtension<GetAcceptExSockaddrsDelegate>(socket, WSAID_GETACCEPTEXSOCKADDRS);
        }

        public static ConnectExDelegate GetConnectEx(IntPtr socket)
        {
            ConnectExDelegate connectEx = GetExtension<ConnectExDelegate>(socket, WSAID_CONNECTEX);
            return (IntPtr s, byte[] socketAddress, int socketAddressLength, IntPtr sendBuffer, int sendDataLength, ref int bytesSent, IocpOverlapped* overlapped) =>
                KeepLastError(connectEx(s, socketAddress, socketAddressLength, sendBuffer, sendDataLength, ref bytesSent, overlapped));
        }

        /// <summary>
        /// Returns 0 on success, or -1 with the reason (ERROR_IO_PENDING while pending) as last error.
        /// </summary>
        public static int DisconnectEx(IntPtr socket, IocpOverlapped* overlapped, int flags, int reserved)
        {
            // Each call runs a fresh WSAIoctl lookup on the socket before disconnecting; flags and
            // reserved are passed on unchanged.
            return KeepLastError(GetExtension<DisconnectExDelegate>(socket, WSAID_DISCONNECTEX)(socket, overlapped, flags, reserved)) ? 0 : -1;
        }
    }
}
