namespace Quavono.Framework.IO.Iocp
{
    /// <summary>
    /// Held by each IocpSocket; nothing calls members on it.
    /// </summary>
    public class CompletionRegister
    {
    }
}
