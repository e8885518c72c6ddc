/*
 * Runs a TCP listener that splits each accepted connection's byte stream into length-prefixed
 * packets and hands each one to the subclass. The constructor starts listening, and OnAccept wraps
 * each new socket in a ConnectionState, which starts reading into its own 100 KB buffer at once.
 * Each read completion in OnRead extracts all complete frames, each a 4-byte length followed by
 * that many bytes, and passes them through OnPacketReceived to the worker pool, which calls
 * PacketReceived. A read error closes the connection and drops it from FConnections. Close stops
 * the listener and closes every tracked connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Quavono.Framework.IO.Iocp;
using Quavono.Framework.Threading;
using System.Threading;
using Galsavel.Framework;

namespace Quavono.Framework
{
    public abstract class AsyncServer
    {        
        /// <summary>
        /// Reads one accepted socket; its own FLock is held by the constructor, OnRead and Close,
        /// so Close cannot run in the middle of a read step.
        /// </summary>
        private class ConnectionState
        {
            private AsyncServer FServer;
            private IocpSocket FSocket;
            /// <summary>
            /// Bytes [0, FOffset) are received but not yet parsed, and they start at a frame
            /// boundary because OnRead moves any leftover bytes to the front.
            /// </summary>
            private byte[] FBuffer;
            private int FOffset;
            /// <summary>
            /// Created once in the constructor and reused for every BeginRead.
            /// </summary>
            private AsyncCallback FOnRead;
            private Lock FLock = new Lock();

            public ConnectionState(AsyncServer server, IocpSocket socket)
            {
                using(FLock.Enter())
                {
                    // 102400 bytes, so a frame's payload can be at most 102396 bytes, which is the
                    // limit OnRead enforces.
                    FBuffer = new byte[(1 << 10) * 100]; // 100 KB
                    FOffset = 0;
                    FServer = server;
                    FSocket = socket;
                    FOnRead = OnRead;
                    // The first read starts under the lock, so a completion that arrives on
                    // another thread waits in OnRead until the constructor releases it.
                    FSocket.BeginRead(FBuffer, FOffset, FBuffer.Length - FOffset, FOnRead, null);
                }
            }

            public void Close()
            {
                using (FLock.Enter())
                {
                    try
                    {
                        FSocket.Close();
                    }
                    catch (Exception e)
                    {
                        Dev.Log(e);
                    }
                }
            }

            private void OnRead(IAsyncResult ar)
            {
                try
                {
                    int read;
                    using(FLock.Enter())
                    {
                        read = FSocket.EndRead(ar);
                        // A zero-byte read means the peer closed the stream; throwing sends it
                        // through the same cleanup as any socket error.
                        if (read == 0)
                            throw new IOException("Connection reset by peer");

                        

                        FOffset += read;
                        // Fewer than 4 bytes cannot hold a length prefix, so the code skips
                        // parsing and the next read appends after FOffset.
                        if (FOffset >= 4)
                        {
                            int index = 0;

                            // Example: FOffset = 10 with a prefix of 3 at index 0: the frame
                            // covers bytes 0 to 6 and is delivered, and index becomes 7; 7 + 4 >
                            // 10 ends the loop, and the 3 leftover bytes move to the front with
                            // FOffset = 3.
                            while ((index + 4) <= FOffset)
                            {
                                // The prefix is read in host byte order and counts only the
                                // payload, not its own 4 bytes.
                                int length = BitConverter.ToInt32(FBuffer, index);
                                // A length that cannot fit in the buffer together with its prefix
                                // could never complete, so it is rejected and the exception closes
                                // the connection.
                                if (length < 0 || length > FBuffer.Length - 4)
                                    throw new IOException("Invalid packet length: " + length);
                                // A frame that has not fully arrived stays in the buffer until a
                                // later read completes it.
                                if ((index + length + 4) > FOffset)
                                    break;
                                index += 4;
                                byte[] packet = new byte[length];
                                Buffer.BlockCopy(FBuffer, index, packet, 0, length);
                                // Each payload is copied into its own array because the next read
                                // overwrites FBuffer.
                                FServer.OnPacketReceived(packet);                            
                                    
                                index += length;
                            }
                            if (FOffset - index > 0)
                            {
                                Buffer.BlockCopy(FBuffer, index, FBuffer, 0, FOffset - index);
                                FOffset = FOffset - index;
                            }
                            else
                                FOffset = 0;
                        }

                        // The next read fills the free space after the kept bytes, and it is
                        // posted even when no frame was complete.
                        FSocket.BeginRead(FBuffer, FOffset, FBuffer.Length - FOffset, FOnRead, null);
                    }
                }
                catch (Exception e)
                {
                    // A failure from any step above, including BeginRead, closes the socket and
                    // removes the connection, and no further read is posted.
                    Dev.Log(e);
                    this.Close();
                    FServer.RemoveConnection(this);
                }                
            }
        }                

        private IPEndPoint FEndPoint;
        private IocpServerSocket FSocket;
        /// <summary>
        /// Set by Close so that OnAccept stops adding connections once shutdown has begun.
        /// </summary>
        private bool FClosed;        

        public AsyncServer(IPEndPoint endpoint)
        {
            // FLock is initialized by its field initializer, which runs before this constructor
            // body.
            using (FLock.Enter())
            {
                FEndPoint = endpoint;                
                FClosed = false;
                FSocket = new IocpServerSocket(FEndPoint, OnAccept);
                FSocket.Listen(25, true);
            }
        }

        public void Close()
        {
             try
            {
                using (FLock.Enter())
                {
                    // FClosed is set under the same lock that OnAccept checks, so no connection
                    // can be added after this point and missed by the loop below.
                    FClosed = true;
                    try
                    {
                        FSocket.Close();
                    }
                    catch (Exception e) {
                        Dev.Log(e);
                    }
                    // The connections are closed but not removed from the list here.
                    foreach (ConnectionState state in FConnections)
                    {
                        state.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Dev.Log(e);
            }
        }

        /// <summary>
        /// Guards FConnections and FClosed.
        /// </summary>
        private Lock FLock = new Lock();
        private List<ConnectionState> FConnections = new List<ConnectionState>();

        private void OnAccept(IocpSocket socket)
        {
            Console.WriteLine("OnAccept: " + FEndPoint);
            try
            {
                using(FLock.Enter())
                {
                    if (!FClosed)
                        FConnections.Add(new ConnectionState(this, socket));
                }
            }
            catch (Exception e)
            {
                Dev.Log(e);
            }
        }

        /// <summary>
        /// Called from the error path of ConnectionState.OnRead.
        /// </summary>
        private void RemoveConnection(ConnectionState connection)
        {
            using (FLock.Enter())
            {
                FConnections.Remove(connection);
            }
        }

        /// <summary>
        /// Implemented by subclasses to handle one frame's payload without its length prefix; it
        /// runs from a worker pool task, outside the connection's lock.
        /// </summary>
        protected abstract void PacketReceived(byte[] packet);

        private void OnPacketReceived(byte[] packet)
        {
            // Queueing keeps the handler from running while OnRead holds the connection lock and
            // from delaying the next read.
            Quavono.Framework.Threading.WorkerPool.QueueTask(OnPacketReceived, packet);                
        }

        /// <summary>
        /// The worker pool entry point, which casts the queued object back to the packet array.
        /// </summary>
        private void OnPacketReceived(object packet)
        {
            PacketReceived((byte[])packet);
        }
    }
}
