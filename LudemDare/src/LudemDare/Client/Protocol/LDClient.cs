/*
 * Maintains one TCP connection to a game server using asynchronous connect, send and receive
 * callbacks. Outgoing byte arrays are queued and written one at a time. CheckSend starts a write
 * only when none is in flight and the connection is up, and OnWrite starts the next one. Incoming
 * bytes accumulate in a growable buffer that CheckIncoming splits into messages framed by a 4-byte
 * length prefix, passing each payload to OnDataReceived in arrival order. An exception in a
 * callback is logged and leads to Terminate, which closes the socket and stops further reads and
 * writes.
 */
using System;
using System.Net.Sockets;
using Quavono.Framework;
using Galsavel.Framework;
using System.Threading;

namespace LudemDare.Client.Protocol
{
    public class LDClient
    {
        private volatile bool FTerminated = false;
        private volatile Socket FSocket;

        private const int MIN_READ = 256;
        /// <summary>
        /// Upper bound for both a single message length and the receive buffer size. Doubling 1024
        /// ten times reaches exactly this value.
        /// </summary>
        private const int MAX_BUFFER = 1048576;

        private volatile byte[] FIncomingBuffer = new byte[1024];
        /// <summary>
        /// End of valid received data in FIncomingBuffer.
        /// </summary>
        private volatile int FIncomingOffset = 0;
        /// <summary>
        /// Start of the first unparsed message; the bytes between the two offsets are pending.
        /// </summary>
        private volatile int FReadOffset = 0;

        private object FSendLock = new object();
        private LockFreeQueue<byte[]> FDataToSend = new LockFreeQueue<byte[]>();

        /// <summary>
        /// True while a BeginSend is outstanding, so writes never overlap.
        /// </summary>
        private volatile bool FIsSending = false;
        private volatile bool FConnected = false;

        /// <summary>
        /// Process-wide counters of completed writes and received messages, shared by every
        /// instance and updated with Interlocked.
        /// </summary>
        public static int FWriteCount = 0;
        public static int FReadCount = 0;

        public LDClient(string host, int port)
        {
            FSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            
            // The connection starts immediately. Send calls made before OnConnect only queue data,
            // which OnConnect then flushes.
            FSocket.BeginConnect(host, port, OnConnect, null);
        }

        private void ConnectionFailed()
        {
            Dev.Log("ConnectionFailed");
        }

        private void Terminate()
        {
            Dev.Log("Terminate");
            FTerminated = true;
            FSocket.Close();
        }

        private void OnConnect(IAsyncResult ar)
        {
            try
            {
                FSocket.EndConnect(ar);

                // The receive loop is armed before FConnected is set and the queue is flushed.
                ReadIntoBuffer();

                FConnected = true;
                CheckSend();
            }
            catch (Exception e)
            {
                Dev.Log(e);
                Terminate();
                ConnectionFailed();
            }
        }

        private void CheckSend()
        {
            byte[] data = null;

            // The lock makes the FIsSending check and the dequeue one step, so Send and OnWrite on
            // different threads cannot start two writes at once.
            lock (FSendLock)
            {
                if (!FIsSending && FConnected)
                {
                    data = FDataToSend.Dequeue();
                    if (data != null)
                    {
                        FIsSending = true;
                        Write(data);
                    }
                }
            }
        }

        /// <summary>
        /// Can be called before the connection is up. Data goes out after any arrays queued
        /// earlier.
        /// </summary>
        public void Send(byte[] data)
        {
            FDataToSend.Enqueue(data);
            CheckSend();
        }

        protected virtual void OnDataReceived(byte[] data)
        {
            ByteReader buffer = new ByteReader(data, 0);
            Interlocked.Increment(ref FReadCount);
        }

        private void Write(byte[] data)
        {
            try
            {
                if (!FTerminated)
                {
                    FSocket.BeginSend(data, 0, data.Length, SocketFlags.None, OnWrite, null);
                }
            }
            catch (Exception e)
            {
                Dev.Log(e);
                Terminate();
            }
        }

        /// <summary>
        /// Each message is a 4-byte length read by BitConverter in machine byte order, followed by
        /// that many payload bytes. The loop consumes complete messages and stops at a partial one,
        /// leaving it for the next receive. Example: 10 pending bytes holding length 6 yield one
        /// 6-byte payload and empty the buffer.
        /// </summary>
        private void CheckIncoming()
        {
            while (FIncomingOffset - FReadOffset >= 4)
            {

                int length = BitConverter.ToInt32(FIncomingBuffer, FReadOffset);
                if (length > MAX_BUFFER)
                {
                    // This throw happens inside OnReceive, whose handler logs it and terminates
                    // the connection.
                    throw new Exception("Invalid input data length is: " + length + " sent by " + FSocket.RemoteEndPoint);
                }

                if (length <= FIncomingOffset - FReadOffset - 4)
                {
                    byte[] data = new byte[length];
                    Buffer.BlockCopy(FIncomingBuffer, FReadOffset + 4, data, 0, length);

                    FReadOffset += 4 + length;

                    // When everything is consumed, both offsets return to zero, so the next
                    // receive starts at the front and no compaction is needed.
                    if (FReadOffset == FIncomingOffset)
                    {
                        FReadOffset = 0;
                        FIncomingOffset = 0;
                    }

                    // Handled here, one after another, in the order they came.
                    OnDataReceived(data);
                }
                else
                {
                    break;
                }
            }
        }

        private void ReadIntoBuffer()
        {
            try
            {
                if (!FTerminated)
                {
                    // Ensures at least MIN_READ free bytes before each receive. If the consumed
                    // space at the front plus the free tail reach MIN_READ, pending bytes shift to
                    // the front; otherwise the buffer doubles. Example with a 1024-byte buffer and
                    // FIncomingOffset 900: FReadOffset 700 gives 124 + 700 ≥ 256, so 200 bytes
                    // move to offset 0. FReadOffset 100 gives 224 < 256, so 800 bytes move into a
                    // 2048-byte buffer.
                    int left = FIncomingBuffer.Length - FIncomingOffset;

                    // resize input buffer if we are out of space
                    if (left < MIN_READ)
                    {
                        if (FReadOffset + left >= MIN_READ)
                        {
                            Buffer.BlockCopy(FIncomingBuffer, FReadOffset, FIncomingBuffer, 0, FIncomingOffset - FReadOffset);
                            FIncomingOffset -= FReadOffset;
                            FReadOffset = 0;
                        }
                        else
                        {
                            int newSize = FIncomingBuffer.Length * 2;
                            if (newSize > MAX_BUFFER)
                            {
                                throw new Exception("MAX_BUFFER(" + MAX_BUFFER + ") (" + FIncomingOffset + ", " + FReadOffset + ") Exceeded by " + FSocket.RemoteEndPoint);
                            }

                            byte[] tempBuffer = new byte[newSize];

                            Buffer.BlockCopy(FIncomingBuffer, FReadOffset, tempBuffer, 0, FIncomingOffset - FReadOffset);
                            FIncomingBuffer = tempBuffer;
                            FIncomingOffset -= FReadOffset;
                            FReadOffset = 0;
                        }
                    }

                    FSocket.BeginReceive(FIncomingBuffer, FIncomingOffset, FIncomingBuffer.Length - FIncomingOffset, SocketFlags.None, OnReceive, null);
                }
            }
            catch (Exception e)
            {
                Dev.Log(e);
                Terminate();
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            try
            {
                if (!FTerminated)
                {
                    // Zero bytes means the peer closed the connection.
                    int bytes = FSocket.EndReceive(ar);
                    if (bytes == 0)
                    {
                        Terminate();
                        return;
                    }

                    FIncomingOffset += bytes;
                    // Complete messages are parsed before the next receive is issued, so the
                    // buffer is never compacted or replaced while a receive is writing into it.
                    CheckIncoming();
                    ReadIntoBuffer();
                }
            }
            catch (Exception e)
            {
                Dev.Log(e);
                Terminate();
            }
        }

        private void OnWrite(IAsyncResult ar)
        {
            try
            {
                if (!FTerminated)
                {
                    FSocket.EndSend(ar);

                    // Cleared before CheckSend so that it can dequeue the next queued array.
                    FIsSending = false;
                    CheckSend();
                    Interlocked.Increment(ref FWriteCount);
                }
            }
            catch (Exception e)
            {
                Dev.Log(e);
                Terminate();
            }
        }
    }
}
