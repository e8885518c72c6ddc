using System;
using System.Runtime.InteropServices;

namespace Quavono.Framework.IO.Iocp
{
    /// <summary>
    /// Windows' OVERLAPPED, followed by the index of the IocpOverlappedHolder that owns it, so a
    /// completion finds its holder again.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IocpOverlapped
    {
        public IntPtr InternalLow;
        public IntPtr InternalHigh;
        public int OffsetLow;
        public int OffsetHigh;
        public IntPtr EventHandle;
        public int ResultIndex;
    }
}
