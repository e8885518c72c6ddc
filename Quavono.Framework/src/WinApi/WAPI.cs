/*
 * Declares the kernel32 calls for creating I/O completion ports, attaching handles to them,
 * posting and dequeuing completions, cancelling I/O and closing handles. SetLastError lets callers
 * read a failure through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using Quavono.Framework.IO.Iocp;

namespace Quavono.Framework.WinApi
{
    /// <summary>
    /// kernel32: handles and I/O completion ports.
    /// </summary>
    public static unsafe class WAPI
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateIoCompletionPort(IntPtr fileHandle, IntPtr existingCompletionPort, IntPtr completionKey, int numberOfConcurrentThreads);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetQueuedCompletionStatus(IntPtr completionPort, out int numberOfBytes, out IntPtr completionKey, out IocpOverlapped* overlapped, int milliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool PostQueuedCompletionStatus(IntPtr completionPort, int numberOfBytes, IntPtr completionKey, IocpOverlapped* overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIoEx(IntPtr handle, IocpOverlapped* overlapped);
    }
}
