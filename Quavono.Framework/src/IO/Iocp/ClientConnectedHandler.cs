/*
 * Callback shape that is handed one IocpSocket and returns nothing.
 */
namespace Quavono.Framework.IO.Iocp
{
    public delegate void ClientConnectedHandler(IocpSocket socket);
}
