namespace Quavono.Framework.IO.Iocp
{
    /// <summary>
    /// The receiver of an overlapped operation's end: Complete with the bytes transferred, or
    /// Timeout when it took too long.
    /// </summary>
    public interface IIocpResult
    {
        void Complete(int length);
        void Timeout();
    }
}
