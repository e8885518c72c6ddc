/*
 * Stand-in for the game's server, speaking the client's protocol (see ClientWorldState and
 * WorldClient) on 127.0.0.1: every packet is an Int32 length and a payload; a client's payload is a
 * short version followed by messages, the server's payload a row of messages. LOGIN gets
 * InitialState, Self, the chunks around the spawn, every Player and every Enemy; PING gets
 * ServerTime; MOVE, ATTACK, CHAT_MESSAGE and REVIVE change the sender (and the attacked entity)
 * and are broadcast as Player or Enemy records; an enemy at 0 hit points and a client that leaves
 * are removed. Players get a colour from their Guid, never black; one enemy stands near the spawn.
 * Each handled message is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LudemDare.Client.Protocol;
using LudumDare.WorldState.Interface;
using Quavono.Framework;

namespace GameServer
{
    public class Server : IDisposable
    {
        private const int DAMAGE = 10;
        private static readonly Stopwatch FClock = Stopwatch.StartNew();

        private class Mob
        {
            public int ID;
            public bool IsEnemy;
            public Connection Connection;
            public int Red, Green, Blue, HitPoints = 100, MaxHitPoints = 100;
            public long ChatTime;
            public string Chat = "";
            public WalkPath Path;
            public int StartX, StartY, EndX, EndY;
            public long StartTime, AttackTime, StateTime;
            public Direction AttackDirection;
            public AttackType AttackType;
            public EntityState State;
        }

        private class Connection
        {
            public TcpClient Client;
            public Mob Player;
        }

        private TcpListener FListener;
        private Action<string> FLog;
        private object FLock = new object();
        private List<Connection> FConnections = new List<Connection>();
        private Dictionary<int, Mob> FMobs = new Dictionary<int, Mob>();
        private int FNextID = 1;
        private Point FSpawn;

        public Server(int port, int seed, Action<string> log)
        {
            FListener = new TcpListener(IPAddress.Loopback, port);
            FLog = log;
            World = new World(seed);
            FSpawn = World.FreeTileNear(0, 0, 0);
            Point enemy = World.FreeTileNear(FSpawn.X, FSpawn.Y, 3);
            Mob mob = NewMob(enemy.X, enemy.Y);
            mob.IsEnemy = true;
            mob.Red = 200;
            mob.HitPoints = mob.MaxHitPoints = 3 * DAMAGE;
        }

        public World World { get; private set; }

        public int Port
        {
            get { return ((IPEndPoint)FListener.LocalEndpoint).Port; }
        }

        // server time in ns, as if the server had been up for an hour when the first one started
        // (the client takes times near 0 as recent); one clock for every server in the process
        public static long Now
        {
            get { return 3600000000000L + (long)(FClock.ElapsedTicks * (1e9 / Stopwatch.Frequency)); }
        }

        public void Start()
        {
            FListener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            FListener.Stop();
            lock (FLock)
            {
                foreach (Connection connection in FConnections.ToArray())
                    connection.Client.Close();
            }
        }

        private Mob NewMob(int x, int y)
        {
            Mob mob = new Mob { ID = FNextID++, Path = new WalkPath(5f, x, y), StartX = x, StartY = y, EndX = x, EndY = y, StartTime = Now };
            FMobs.Add(mob.ID, mob);
            return mob;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Connection connection = new Connection { Client = FListener.AcceptTcpClient() };
                    connection.Client.NoDelay = true;
                    lock (FLock)
                        FConnections.Add(connection);
                    new Thread(() => Read(connection)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Read(Connection connection)
        {
            try
            {
                Stream stream = connection.Client.GetStream();
                byte[] header = new byte[4];
                while (ReadFully(stream, header))
                {
                    byte[] data = new byte[BitConverter.ToInt32(header, 0)];
                    if (!ReadFully(stream, data))
                        break;
                    lock (FLock)
                        Handle(connection, data);
                }
            }
            catch (Exception e)
            {
                FLog("connection error: " + e.Message);
            }
            Leave(connection);
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int offset = 0; offset < buffer.Length; )
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                    return false;
                offset += read;
            }
            return true;
        }

        private void Leave(Connection connection)
        {
            lock (FLock)
            {
                FConnections.Remove(connection);
                connection.Client.Close();
                if (connection.Player != null)
                {
                    FMobs.Remove(connection.Player.ID);
                    FLog("LEAVE " + connection.Player.ID);
                    ByteBuilder bb = new ByteBuilder();
                    bb.Append((byte)MessageType.RemovePlayer);
                    bb.Append(connection.Player.ID);
                    Broadcast(bb);
                }
            }
        }

        private void Handle(Connection connection, byte[] data)
        {
            ByteReader reader = new ByteReader(data);
            short version = (short)(reader.ReadByte() | reader.ReadByte() << 8);
            Mob self = connection.Player;
            while (reader.HasMoreData)
            {
                MessageType type = (MessageType)reader.ReadByte();
                if (self == null && type != MessageType.Login)
                {
                    FLog("ignored " + type + " before LOGIN");
                    return;
                }
                switch (type)
                {
                    case MessageType.Login:
                        byte[] guid = new byte[16];
                        for (int i = 0; i < guid.Length; i++)
                            guid[i] = reader.ReadByte();
                        self = Login(connection, new Guid(guid));
                        FLog("LOGIN " + new Guid(guid) + " version " + version + " as " + self.ID);
                        break;
                    case MessageType.Ping:
                        long pingStart = reader.ReadInt64();
                        ByteBuilder pong = new ByteBuilder();
                        pong.Append((byte)MessageType.ServerTime);
                        pong.Append(Now);
                        pong.Append(pingStart);
                        Send(connection, pong);
                        FLog("PING " + self.ID);
                        break;
                    case MessageType.MoveTo:
                        int x = reader.ReadInt32();
                        int y = reader.ReadInt32();
                        Point from = Position(self);
                        self.Path = World.CalculatePath(self.Path, x, y);
                        self.StartX = from.X;
                        self.StartY = from.Y;
                        self.EndX = x;
                        self.EndY = y;
                        self.StartTime = Now;
                        Broadcast(Record(self));
                        FLog("MOVE " + self.ID + " from " + from.X + "," + from.Y + " to " + x + "," + y);
                        break;
                    case MessageType.Attack:
                        Attack(self, reader.ReadInt32());
                        break;
                    case MessageType.ChatMessage:
                        self.Chat = reader.ReadString();
                        self.ChatTime = Now;
                        Broadcast(Record(self));
                        FLog("CHAT_MESSAGE " + self.ID + ": " + self.Chat);
                        break;
                    case MessageType.Revive:
                        self.HitPoints = self.MaxHitPoints;
                        self.State = EntityState.Normal;
                        self.StateTime = Now;
                        Broadcast(Record(self));
                        FLog("REVIVE " + self.ID);
                        break;
                    default:
                        FLog("unknown message " + (int)type + " from " + self.ID);
                        return;
                }
            }
        }

        private Mob Login(Connection connection, Guid guid)
        {
            byte[] colour = guid.ToByteArray();
            Mob self = NewMob(FSpawn.X, FSpawn.Y);
            self.Red = 56 + colour[0] % 200;
            self.Green = 56 + colour[1] % 200;
            self.Blue = 56 + colour[2] % 200;
            self.Connection = connection;
            connection.Player = self;

            // one packet, so that the client handles it in this order
            ByteBuilder bb = new ByteBuilder();
            bb.Append((byte)MessageType.InitialState);
            bb.Append(World.WorldSeed);
            bb.Append((byte)MessageType.Self);
            bb.Append(self.ID);
            for (int cy = World.ChunkOf(FSpawn.Y) - 1; cy <= World.ChunkOf(FSpawn.Y) + 1; cy++)
                for (int cx = World.ChunkOf(FSpawn.X) - 1; cx <= World.ChunkOf(FSpawn.X) + 1; cx++)
                {
                    bb.Append((byte)MessageType.Chunk);
                    bb.Append(World.ChunkID(cx, cy));
                    bb.Append(cx);
                    bb.Append(cy);
                }
            foreach (Mob mob in FMobs.Values)
                Record(mob, bb);
            Send(connection, bb);

            foreach (Connection other in FConnections.Where(c => c != connection && c.Player != null))
                Send(other, Record(self));
            return self;
        }

        private void Attack(Mob self, int id)
        {
            Mob target;
            if (!FMobs.TryGetValue(id, out target) || target == self)
            {
                FLog("ATTACK " + self.ID + " on unknown " + id);
                return;
            }

            self.AttackTime = Now;
            self.AttackDirection = WalkPath.CalcDirection(Position(self), Position(target));
            self.AttackType = target.IsEnemy ? AttackType.Shoot : AttackType.Mate;
            target.HitPoints = Math.Max(0, target.HitPoints - DAMAGE);
            target.State = target.HitPoints == 0 ? EntityState.Dying : EntityState.Hit;
            target.StateTime = Now;
            FLog("ATTACK " + self.ID + " " + self.AttackType + " " + self.AttackDirection + " on " + id + ", hit points " + target.HitPoints);

            if (target.IsEnemy && target.HitPoints == 0)
            {
                FMobs.Remove(id);
                ByteBuilder bb = new ByteBuilder();
                bb.Append((byte)MessageType.RemoveEnemy);
                bb.Append(id);
                Broadcast(bb);
            }
            else
            {
                Broadcast(Record(target));
            }
            Broadcast(Record(self));
        }

        private static Point Position(Mob mob)
        {
            mob.Path.Progress(Now);
            return new Point(mob.Path.X, mob.Path.Y);
        }

        private ByteBuilder Record(Mob mob)
        {
            return Record(mob, new ByteBuilder());
        }

        // the fields ClientWorldState reads for MessageType.Player and MessageType.Enemy
        private ByteBuilder Record(Mob mob, ByteBuilder bb)
        {
            bb.Append((byte)(mob.IsEnemy ? MessageType.Enemy : MessageType.Player));
            bb.Append(mob.ID);
            if (mob.IsEnemy)
                bb.Append((byte)0);
            bb.Append(mob.Red);
            bb.Append(mob.Green);
            bb.Append(mob.Blue);
            bb.Append(mob.HitPoints);
            bb.Append(mob.MaxHitPoints);
            if (!mob.IsEnemy)
            {
                bb.Append(mob.ChatTime);
                bb.Append(mob.Chat);
            }
            bb.Append(mob.StartTime);
            bb.Append(mob.StartX);
            bb.Append(mob.StartY);
            bb.Append(mob.EndX);
            bb.Append(mob.EndY);
            bb.Append(mob.StartTime);
            bb.Append(mob.AttackTime);
            bb.Append((int)mob.AttackDirection);
            bb.Append((int)mob.AttackType);
            bb.Append(mob.StateTime);
            bb.Append((int)mob.State);
            return bb;
        }

        private void Broadcast(ByteBuilder bb)
        {
            byte[] data = bb.ToArray(true);
            foreach (Connection connection in FConnections.Where(c => c.Player != null).ToArray())
                Send(connection, data);
        }

        private void Send(Connection connection, ByteBuilder bb)
        {
            Send(connection, bb.ToArray(true));
        }

        private void Send(Connection connection, byte[] data)
        {
            try
            {
                connection.Client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                FLog("send to " + (connection.Player == null ? 0 : connection.Player.ID) + " failed: " + e.Message);
                connection.Client.Close();
            }
        }
    }
}
