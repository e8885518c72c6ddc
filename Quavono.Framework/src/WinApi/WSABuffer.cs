using System.Runtime.InteropServices;

namespace Quavono.Framework.WinApi
{
    /// <summary>
    /// Winsock's WSABUF: the length of a buffer, then a pointer to it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct WSABuffer
    {
        public int Length;
        public byte* Pointer;
    }
}
