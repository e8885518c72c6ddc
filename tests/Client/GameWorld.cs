using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using GameServer;
using LudemDare.Client.Protocol;
using LudumDare.Server.WorldState;
using LudumDare.WorldState.Interface;

namespace Tests.Client
{
    // The server stand-in on a free loopback port, and clients joined to it as the program does.
    public sealed class GameWorld : IDisposable
    {
        public const int Seed = 4711;
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public readonly Server Server;

        public GameWorld()
        {
            Server = new Server(0, Seed, Log.Enqueue);
            Server.Start();
        }

        public ClientWorldState Join()
        {
            ClientWorldState client = new ClientWorldState("127.0.0.1", Server.Port);
            client.Login(Guid.NewGuid());
            client.SetScreenSize(20, 15);
            // Ready comes with the first chunk; the own Player record (never black) ends the login.
            // A slow login ping can leave the clock some milliseconds off, so the joined client pings
            // until it is near; a clock that no ping has synced stays seconds off.
            Stopwatch lastPing = Stopwatch.StartNew();
            WaitFor(() =>
            {
                bool joined = client.Ready && client.CurrentView.Color.ToArgb() != Color.Black.ToArgb();
                long off = Math.Abs(WorldTime.GetTimeNS() - Server.Now);
                bool synced = off < 50000000;
                if (joined && !synced && off < 1000000000 && lastPing.ElapsedMilliseconds > 100)
                {
                    client.Ping();
                    lastPing.Restart();
                }
                return joined && synced;
            });
            return client;
        }

        public int Count(string text)
        {
            return Log.Count(line => line.Contains(text));
        }

        // a chat message as fence: the server handles a client's messages in order
        public void Fence(ClientWorldState client)
        {
            string text = "fence " + Guid.NewGuid();
            client.SendChatMessage(text);
            WaitFor(() => Count(text) > 0);
        }

        public static TileState TileAt(ClientWorldState client, int x, int y)
        {
            int cx = (int)Math.Floor((x + 32) / 64.0), cy = (int)Math.Floor((y + 32) / 64.0);
            return client.GetChunk(cx, cy)[x + 32 - cx * 64, y + 32 - cy * 64];
        }

        public static bool Free(ClientWorldState client, int x, int y)
        {
            return TileAt(client, x, y).Passability > 0;
        }

        // the tiles around center that match, nearest first
        public static IEnumerable<Point> Find(Point center, Func<Point, bool> match, int radius = 40)
        {
            for (int r = 0; r <= radius; r++)
                for (int dy = -r; dy <= r; dy++)
                    for (int dx = -r; dx <= r; dx++)
                        if (Math.Max(Math.Abs(dx), Math.Abs(dy)) == r && match(new Point(center.X + dx, center.Y + dy)))
                            yield return new Point(center.X + dx, center.Y + dy);
        }

        public static Point Reachable(ClientWorldState client, Point from, int distance)
        {
            WalkPath path = new WalkPath(5f, from.X, from.Y);
            return Find(from, p => Math.Max(Math.Abs(p.X - from.X), Math.Abs(p.Y - from.Y)) >= distance && client.CalculatePath(path, p.X, p.Y) != path).First();
        }

        public static IEnumerable<Entity> Around(ClientWorldState client, Point center, int radius)
        {
            return Find(center, p => true, radius).SelectMany(p => client.GetEntities(p.X, p.Y)).ToList();
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException();
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
