/*
 * Tests client rules against a server started on loopback by GameWorld. A JoinedClient fixture
 * shares one joined ClientWorldState across the facts that read chunks, paths and views. The
 * socket facts open their own TcpListener on a free port and drive a Probe, a WorldClient
 * subclass, directly. In both directions a packet is a little-endian Int32 length followed by that
 * many bytes. Client packets start with a two-byte version and a MessageType byte. The remaining
 * facts check chunk ids, path finding around a wall, walk-path timing, step directions and chunk
 * lookup at a negative chunk edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Algorithms;
using LudemDare.Client.Protocol;
using LudumDare.WorldState.Interface;
using Quavono.Framework;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// xUnit builds this once for the class through IClassFixture and disposes it after the last
    /// fact, which shuts the server down.
    /// </summary>
    public sealed class JoinedClient : IDisposable
    {
        public readonly GameWorld World = new GameWorld();
        public readonly ClientWorldState Client;

        public JoinedClient()
        {
            // Join waits until the client is Ready, shows a non-black view colour and has a clock
            // within 50 ms of the server's. It throws TimeoutException if that takes more than 10
            // s.
            Client = World.Join();
        }

        public void Dispose()
        {
            World.Dispose();
        }
    }

    // The rules the client's jobs rest on.
    public class ClientRuleTests : IClassFixture<JoinedClient>
    {
        /// <summary>
        /// Every fact in the class shares this client, so one fact's moves or requests can change
        /// what the next fact sees.
        /// </summary>
        private readonly ClientWorldState FClient;

        public ClientRuleTests(JoinedClient joined)
        {
            FClient = joined.Client;
        }

        /// <summary>
        /// Exposes the protected send calls and records the first byte of each received packet in
        /// Handled, in the order they were handled.
        /// </summary>
        private class Probe : WorldClient
        {
            public Probe(int port) : base("127.0.0.1", port) { }
            public void Move(int x, int y) { SendMoveTo(x, y); }
            public void Attack(int id) { SendAttack(id); }

            public readonly System.Collections.Concurrent.BlockingCollection<byte> Handled = new System.Collections.Concurrent.BlockingCollection<byte>();
            protected override void OnDataReceived(byte[] data)
            {
                // Handling packet 1 takes a second, so if packets were handled concurrently, 2 and
                // 3 would land in Handled before it.
                if (data[0] == 1)
                    System.Threading.Thread.Sleep(1000); // a packet that takes long, as a login's chunks do
                Handled.Add(data[0]);
            }
        }

        /// <summary>
        /// Reads the Int32 length prefix, then exactly that many bytes, checks the header and
        /// returns a reader positioned at the payload.
        /// </summary>
        private static ByteReader NextPacket(BinaryReader input, MessageType type)
        {
            ByteReader reader = new ByteReader(input.ReadBytes(input.ReadInt32()));
            // C# evaluates operands left to right, so the first byte is the low one: bytes 1, 0
            // give 1 | 0 << 8 = 1.
            Assert.Equal(1, reader.ReadByte() | reader.ReadByte() << 8); // the client's version
            Assert.Equal(type, (MessageType)reader.ReadByte());
            return reader;
        }

        [Fact]
        public void ClientPacketsReadBackField()
        {
            // Port 0 lets the OS choose a free port; LocalEndpoint reports the chosen one to the
            // Probe.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Probe probe = new Probe(((IPEndPoint)listener.LocalEndpoint).Port);
            Guid id = Guid.NewGuid();
            probe.Login(id);
            probe.Move(3, -4);
            probe.Attack(7);
            probe.SendChatMessage("grüß dich");
            probe.Revive();

            using (TcpClient connection = listener.AcceptTcpClient())
            {
                // Stopping the listener ends new accepts only; the accepted connection stays open.
                listener.Stop();
                BinaryReader input = new BinaryReader(connection.GetStream());
                ByteReader reader = NextPacket(input, MessageType.Login);
                byte[] guid = new byte[16];
                // The 16 payload bytes must follow the layout of Guid's byte-array constructor to
                // compare equal to id.
                for (int i = 0; i < 16; i++)
                    guid[i] = reader.ReadByte();
                Assert.Equal(id, new Guid(guid));
                Assert.False(reader.HasMoreData);

                reader = NextPacket(input, MessageType.MoveTo);
                Assert.Equal(3, reader.ReadInt32());
                Assert.Equal(-4, reader.ReadInt32());
                // A MoveTo also carries a Ping byte and an Int64 timestamp. The assert requires it
                // to lie 0 to 10 s (10,000,000,000 ns) behind PerfMon.GetNS.
                Assert.Equal(MessageType.Ping, (MessageType)reader.ReadByte());
                Assert.InRange(PerfMon.GetNS() - reader.ReadInt64(), 0, 10000000000L);
                Assert.False(reader.HasMoreData);

                // Attack carries only the Int32 id. The non-ASCII chat text checks that ReadString
                // decodes what the client encoded. Revive has no payload at all.
                Assert.Equal(7, NextPacket(input, MessageType.Attack).ReadInt32());
                Assert.Equal("grüß dich", NextPacket(input, MessageType.ChatMessage).ReadString());
                Assert.False(NextPacket(input, MessageType.Revive).HasMoreData);
            }
        }

        [Fact]
        public void ServerPacketsAreHandledInTheirOrder()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Probe probe = new Probe(((IPEndPoint)listener.LocalEndpoint).Port);
            using (TcpClient connection = listener.AcceptTcpClient())
            {
                listener.Stop();
                // Each packet is a four-byte length of 1 followed by its single byte. Sending all
                // three in one write makes the client split them out of one read.
                byte[] packets = { 1, 0, 0, 0, 1, 1, 0, 0, 0, 2, 1, 0, 0, 0, 3 }; // three, in one write
                connection.GetStream().Write(packets, 0, packets.Length);
                List<byte> handled = new List<byte>();
                // Waits up to 5 s for each byte and stops after three or on the first timeout, so
                // a missing packet gives a shorter list.
                for (byte next; handled.Count < 3 && probe.Handled.TryTake(out next, 5000); )
                    handled.Add(next);
                Assert.Equal(new byte[] { 1, 2, 3 }, handled);
            }
        }

        [Fact]
        public void ChunkIdComesFromThePosition()
        {
            Assert.Equal(100000000L | 100000000L << 32, FClient.ChunkIDFromPosition(0, 0));
            Assert.Equal(1L, FClient.ChunkIDFromPosition(1, 0));
            Assert.Equal(1L << 32, FClient.ChunkIDFromPosition(0, 1));
            Assert.Equal(-1L, FClient.ChunkIDFromPosition(-1, -1));
            // The 49 positions of a 7 x 7 square around the origin must give 49 different ids.
            List<long> ids = new List<long>();
            for (int y = -3; y <= 3; y++)
                for (int x = -3; x <= 3; x++)
                    ids.Add(FClient.ChunkIDFromPosition(x, y));
            Assert.Equal(49, ids.Distinct().Count());
            // The chunk returned by GetChunk carries the same id that ChunkIDFromPosition
            // computes.
            Assert.Equal(FClient.ChunkIDFromPosition(1, -1), FClient.GetChunk(1, -1).ID);
        }

        [Fact]
        public void PathGoesAroundAWallFromEndToStart()
        {
            IWorldView view = FClient.CurrentView;
            Func<int, int, bool> free = (x, y) => GameWorld.Free(FClient, x, y);
            List<PathFinderNode> path = null;
            PathFindingView grid = null;
            PathFinderFast finder = null;
            Point from = Point.Empty, to = Point.Empty, wall = Point.Empty;
            // a tile in a wall three tiles high, free on its left and right
            foreach (Point candidate in GameWorld.Find(new Point(view.X, view.Y), p => !free(p.X, p.Y - 1) && !free(p.X, p.Y) && !free(p.X, p.Y + 1) && free(p.X - 1, p.Y) && free(p.X + 1, p.Y)))
            {
                // Candidates come nearest first. The grid is centred on the wall tile, and
                // Translate maps world tiles to grid cells.
                wall = candidate;
                grid = new PathFindingView(FClient, wall.X, wall.Y);
                finder = new PathFinderFast(grid) { Formula = HeuristicFormula.Manhattan, HeavyDiagonals = true, SearchLimit = 50000, ReopenCloseNodes = true };
                from = grid.Translate(wall.X - 1, wall.Y);
                to = grid.Translate(wall.X + 1, wall.Y);
                // Stops at the first candidate with a path. If no candidate has one, path stays
                // null and path.First() throws.
                if ((path = finder.FindPath(from, to)) != null)
                    break;
            }

            // FindPath lists nodes from the target back to the start.
            Assert.Equal(to, new Point(path.First().X, path.First().Y));
            Assert.Equal(from, new Point(path.Last().X, path.Last().Y));
            // From and to lie two tiles apart across the wall, so a straight path would have 3
            // nodes: from, wall and to.
            Assert.True(path.Count > 3); // not through the wall
            for (int i = 1; i < path.Count; i++)
            {
                // Every node after the first is passable, and each step moves exactly one tile,
                // diagonals included.
                Assert.True(grid[path[i].X, path[i].Y] > 0);
                Assert.Equal(1, Math.Max(Math.Abs(path[i].X - path[i - 1].X), Math.Abs(path[i].Y - path[i - 1].Y)));
            }

            // Null in three cases: a wall target, a target one cell past MaxX, and a search limit
            // of 1 node.
            Assert.Null(finder.FindPath(from, grid.Translate(wall.X, wall.Y))); // into the wall
            Assert.Null(finder.FindPath(from, new Point(grid.MaxX + 1, 0))); // outside the view
            finder.SearchLimit = 1;
            Assert.Null(finder.FindPath(from, to));
        }

        [Fact]
        public void WalkPathProgressesAlongItsPoints()
        {
            // At 5 tiles per second, one straight step takes 0.2 s. Progress takes nanoseconds.
            WalkPath path = new WalkPath(5f, 0, 0).NextWalkPath(0);
            path.AddPoint(new Point(0, 0));
            path.AddPoint(new Point(1, 0));
            path.AddPoint(new Point(2, 1));

            path.Progress(100000000); // 0.1 s of the 0.2 s to the next tile
            Assert.Equal(new Point(0, 0), new Point(path.X, path.Y));
            Assert.Equal(0.5f, path.FractionX, 3);
            Assert.Equal(Direction.E, path.Direction);
            Assert.True(path.Active);

            // At 0.4 s in total, the 0.2 s step east is done, and the walker is part way along the
            // diagonal to (2, 1).
            path.Progress(300000000);
            Assert.Equal(new Point(1, 0), new Point(path.X, path.Y));
            Assert.Equal(Direction.SE, path.Direction);
            Assert.InRange(path.FractionY, 0.1f, 0.5f);

            // A further second passes the last point, so the path stops there and reports no
            // direction.
            path.Progress(1000000000);
            Assert.Equal(new Point(2, 1), new Point(path.X, path.Y));
            Assert.False(path.Active);
            Assert.Equal(Direction.None, path.Direction);
        }

        [Theory]
        [InlineData(0, -1, Direction.N)]
        [InlineData(1, -1, Direction.NE)]
        [InlineData(1, 0, Direction.E)]
        [InlineData(1, 1, Direction.SE)]
        [InlineData(0, 1, Direction.S)]
        [InlineData(-1, 1, Direction.SW)]
        [InlineData(-1, 0, Direction.W)]
        [InlineData(-1, -1, Direction.NW)]
        [InlineData(0, 0, Direction.None)]
        public void DirectionFollowsTheStep(int dx, int dy, Direction direction)
        {
            // Negative dy is north, so y grows southward as on the screen.
            Assert.Equal(direction, WalkPath.CalcDirection(new Point(5, 5), new Point(5 + dx, 5 + dy)));
        }

        [Fact]
        public void AnExactNegativeMultipleOf64LiesInTheChunkBelow()
        {
            // world -96 is -64 after the shift by 32: chunk -1, tile 0
            IWorldView view = FClient.CurrentView;
            // Centred on world (-96, -96), so that tile falls in both chunk -1 columns and chunk
            // -1 rows.
            PathFindingView grid = new PathFindingView(FClient, -96, -96);
            Chunk left = FClient.GetChunk(-1, 0), top = FClient.GetChunk(0, -1);
            // Covers every tile of chunk (-1, 0)'s left column and chunk (0, -1)'s top row. Tile i
            // maps to world coordinate i - 32.
            for (int i = 0; i < 64; i++)
            {
                // The view is indexed relative to view.X and view.Y, and the path grid through
                // Translate; both must agree with the chunk's own tiles.
                Assert.Equal(left[0, i].Type, view[-96 - view.X, i - 32 - view.Y].Type);
                Assert.Equal(top[i, 0].Type, view[i - 32 - view.X, -96 - view.Y].Type);
                Point p = grid.Translate(-96, i - 32);
                Assert.Equal(left[0, i].Passability, grid[p.X, p.Y]);
                p = grid.Translate(i - 32, -96);
                Assert.Equal(top[i, 0].Passability, grid[p.X, p.Y]);
            }
        }
    }
}
