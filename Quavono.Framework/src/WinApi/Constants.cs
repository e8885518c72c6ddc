/*
 * Win32 error code meaning an overlapped operation is still in progress.
 */
namespace Quavono.Framework.WinApi
{
    public static class Constants
    {
        public const int ERROR_IO_PENDING = 997;
    }
}
