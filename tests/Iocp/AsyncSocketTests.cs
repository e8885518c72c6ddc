/*
 * Exercises AsyncServer, AsyncClient and IocpSocket over loopback TCP. The server reads packets
 * framed as a four-byte BitConverter length followed by the payload, and hands each complete
 * payload to PacketReceived. The Server and Client subclasses push what they receive or learn into
 * blocking collections and events, so the test thread waits on them with a timeout. Each test
 * finds a free port, connects, drives traffic, and pauses or closes every endpoint in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quavono.Framework;
using Quavono.Framework.IO.Iocp;
using Xunit;

namespace Tests.Iocp
{
    public class AsyncSocketTests
    {
        /// <summary>
        /// Upper bound in milliseconds on each wait, so a failure shows as a false result rather
        /// than a hang.
        /// </summary>
        const int Wait = 10000;
        // AsyncServer's connection buffer is 100 KB, the length prefix included.
        const int MaxLength = 100 * 1024 - 4;

        class Server : AsyncServer
        {
            /// <summary>
            /// A thread-safe queue that the test drains with TryTake and a timeout.
            /// </summary>
            public readonly BlockingCollection<byte[]> Packets = new BlockingCollection<byte[]>();
            public Server(IPEndPoint endpoint) : base(endpoint) { }
            protected override void PacketReceived(byte[] packet) { Packets.Add(packet); }
        }

        class Client : AsyncClient
        {
            /// <summary>
            /// Set from Connected; one test resets it to wait for a reconnect.
            /// </summary>
            public readonly ManualResetEventSlim IsConnected = new ManualResetEventSlim();
            public readonly BlockingCollection<byte[]> Reads = new BlockingCollection<byte[]>();
            public Client(IPEndPoint endpoint, ClientMode mode) : base(endpoint, mode) { }
            protected override void Connected() { IsConnected.Set(); }
            protected override void Read(byte[] data) { Reads.Add(data); }
        }

        static IPEndPoint FreeEndPoint()
        {
            // Port 0 makes the OS pick a free port, which is released at once for the code under
            // test to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var endpoint = (IPEndPoint)listener.LocalEndpoint;
            listener.Stop();
            return endpoint;
        }

        static byte[] Payload(byte id, int length)
        {
            // Byte i is id + 7i wrapped to a byte, so the first byte equals id and lets packets be
            // sorted back into send order.
            return Enumerable.Range(0, length).Select(i => (byte)(id + i * 7)).ToArray();
        }

        static byte[] Framed(byte[] payload)
        {
            // Uses the same length prefix the server reads, in BitConverter's byte order.
            return BitConverter.GetBytes(payload.Length).Concat(payload).ToArray();
        }

        [Fact]
        public void ServerReassemblesThePacketsAClientWrites()
        {
            var endpoint = FreeEndPoint();
            var server = new Server(endpoint);
            var client = new Client(endpoint, ClientMode.Write);
            try
            {
                Assert.True(client.IsConnected.Wait(Wait));
                byte[][] sent = { Payload(0, 10), Payload(1, 300), Payload(2, 5000), Payload(3, MaxLength) };
                byte[] split = Framed(sent[2]);

                // Framing cases: two packets in one write, one packet split over two writes, and a
                // packet of the largest length the buffer takes.
                client.Enqueue(Framed(sent[0]).Concat(Framed(sent[1])).ToArray()); // two in one write
                client.Enqueue(split.Take(1000).ToArray()); // one over two writes
                // The pause lets the first 1000 bytes arrive alone, so the server has to hold a
                // partial packet.
                Thread.Sleep(100);
                client.Enqueue(split.Skip(1000).ToArray());
                client.Enqueue(Framed(sent[3])); // the largest the buffer takes, over several reads

                var received = new byte[4][];
                for (int i = 0; i < received.Length; i++)
                {
                    Assert.True(server.Packets.TryTake(out received[i], Wait));
                }
                // WorkerPool hands packets to PacketReceived on several IO threads.
                Assert.Equal(sent, received.OrderBy(p => p[0]).ToArray());
                // No fifth packet arrives, so the stream was split into exactly four.
                Assert.False(server.Packets.TryTake(out _, 200));
            }
            finally
            {
                client.Pause();
                server.Close();
            }
        }

        [Fact]
        public void ServerClosesAConnectionThatSendsAnInvalidLength()
        {
            var endpoint = FreeEndPoint();
            var server = new Server(endpoint);
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.ReceiveTimeout = Wait;
                    socket.Connect(endpoint);
                    // A length one over MaxLength makes the server close the connection, which
                    // Receive reports as 0 bytes; ReceiveTimeout bounds the wait.
                    socket.Send(BitConverter.GetBytes(MaxLength + 1));

                    Assert.Equal(0, socket.Receive(new byte[16]));
                }
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void ClientWritesToAndReadsFromItsPeer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Here a plain TcpListener plays the peer, and ReadWrite mode lets the client send and
            // receive.
            var client = new Client((IPEndPoint)listener.LocalEndpoint, ClientMode.ReadWrite);
            try
            {
                var accept = listener.AcceptSocketAsync();
                Assert.True(accept.Wait(Wait) && client.IsConnected.Wait(Wait));
                using (var peer = accept.Result)
                {
                    peer.ReceiveTimeout = Wait;
                    client.Enqueue(Encoding.ASCII.GetBytes("hello"));
                    var buffer = new byte[5];
                    // Receive may return fewer bytes than asked, so it loops until all five are
                    // in.
                    for (int at = 0; at < 5; )
                    {
                        at += peer.Receive(buffer, at, 5 - at, SocketFlags.None);
                    }
                    Assert.Equal("hello", Encoding.ASCII.GetString(buffer));

                    peer.Send(Encoding.ASCII.GetBytes("world"));
                    string read = "";
                    // The five bytes may arrive over several Read callbacks.
                    while (read.Length < 5)
                    {
                        Assert.True(client.Reads.TryTake(out byte[] data, Wait));
                        read += Encoding.ASCII.GetString(data);
                    }
                    Assert.Equal("world", read);

                    // the peer closes: the client connects again
                    client.IsConnected.Reset();
                    var again = listener.AcceptSocketAsync();
                    // Closing the send side ends the client's stream, and the client then connects
                    // to the listener again.
                    peer.Shutdown(SocketShutdown.Send);
                    Assert.True(again.Wait(Wait) && client.IsConnected.Wait(Wait));
                    client.Pause();
                    again.Result.Dispose();
                }
            }
            finally
            {
                client.Pause();
                listener.Stop();
            }
        }

        [Fact]
        public void ServerAndClientWorkOnIPv6()
        {
            // Reuses a port found free on IPv4 for the IPv6 loopback.
            var endpoint = new IPEndPoint(IPAddress.IPv6Loopback, FreeEndPoint().Port);
            var server = new Server(endpoint);
            var client = new Client(endpoint, ClientMode.Write);
            try
            {
                Assert.True(client.IsConnected.Wait(Wait));
                client.Enqueue(Framed(Payload(7, 20)));
                Assert.True(server.Packets.TryTake(out byte[] packet, Wait));
                Assert.Equal(Payload(7, 20), packet);
            }
            finally
            {
                client.Pause();
                server.Close();
            }
        }

        [Fact]
        public void ATimedOutReadCallsBackOnceAndLeavesLaterDataToTheNextRead()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var socket = new IocpSocket(AddressFamily.InterNetwork);
            try
            {
                var connected = new ManualResetEventSlim();
                // Uses IocpSocket's Begin and End pairs directly, without the client wrapper.
                socket.BeginConnect((IPEndPoint)listener.LocalEndpoint, ar => { socket.EndConnect(ar); connected.Set(); }, null);
                var accept = listener.AcceptSocketAsync();
                Assert.True(accept.Wait(Wait) && connected.Wait(Wait));
                using (var peer = accept.Result)
                {
                    var ends = new BlockingCollection<Exception>();
                    var pending = socket.BeginRead(new byte[16], 0, 16, ar =>
                    {
                        // Records null for a completed read, or whatever EndRead throws.
                        try { socket.EndRead(ar); ends.Add(null); } catch (Exception e) { ends.Add(e); }
                    }, null);
                    ((IIocpResult)pending).Timeout(); // as the 60 s timer does
                    Assert.True(ends.TryTake(out Exception end, Wait));
                    // Timeout completes the pending read so that EndRead throws TimeoutException.
                    Assert.IsType<TimeoutException>(end);

                    peer.Send(Encoding.ASCII.GetBytes("late"));
                    // Data sent after the timeout does not run the timed-out callback a second
                    // time.
                    Assert.False(ends.TryTake(out end, 300));
                    var buffer = new byte[16];
                    var read = new BlockingCollection<int>();
                    socket.BeginRead(buffer, 0, 16, ar => read.Add(socket.EndRead(ar)), null);
                    Assert.True(read.TryTake(out int length, Wait));
                    // A new read receives the data that arrived after the timeout.
                    Assert.Equal("late", Encoding.ASCII.GetString(buffer, 0, length));
                }
            }
            finally
            {
                socket.Close();
                listener.Stop();
            }
        }
    }
}
