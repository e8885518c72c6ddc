/*
 * Keeps a client-side copy of the game world, filled from binary server messages, and animates the
 * local player's walk path between those messages. OnDataReceived reads typed records one after
 * another from each buffer. It stores chunks, routes Player records either to the local player's
 * own fields or to the FPlayers table, and keeps enemies in FEnemies. A background thread started
 * by the constructor advances the local path under FUpdateLock, then progresses each other player
 * and enemy against the local position. MoveTo and Attack turn input into path-finding and server
 * requests, and CurrentView takes a snapshot of the path under the same lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

using LudumDare.Server.WorldState;

using Quavono.Framework;
using Quavono.Framework.Collections;
using Galsavel.Framework;
using LudumDare.WorldState.Interface;

using Algorithms;
using System.Drawing;
using System.Collections.Concurrent;

using Direction = LudumDare.WorldState.Interface.Direction;

namespace LudemDare.Client.Protocol
{
    public class ClientWorldState: WorldClient, IWorldState, ILDWorldState
    {
        /// <summary>
        /// Called when an InitialState message arrives. It clears players and enemies but keeps
        /// chunks, marks the state not ready and re-arms the first self update, so the next own
        /// Player record seeds the path again. Holding FUpdateLock keeps Execute from progressing a
        /// half-reset path.
        /// </summary>
        private void Reset()
        {
            lock (FUpdateLock)
            {
                FUserPath = new WalkPath(5f);
                FReady = false;

                FPlayers.Clear();
                FEnemies.Clear();
                FIsFirstSelfUpdate = true;

                FLastAttackTime = 0;
                FLastMateTime = 0;
                FAttackDirection = Direction.None;
                FLastStateChange = 0;
                FEntityState = LudumDare.WorldState.Interface.EntityState.Normal;
                FAttackType = LudumDare.WorldState.Interface.AttackType.Shoot;

                FHitPoints = 100;
                FMaxHitPoints = 100;
            }
        }

        /// <summary>
        /// The update thread starts at once, before any server data arrives, and runs as a
        /// background thread so it does not keep the process alive.
        /// </summary>
        public ClientWorldState(string host, int port)
            : base(host, port)
        {
            FThread = new Thread(Execute);
            FThread.IsBackground = true;
            FThread.Start();
        }

        /// <summary>
        /// Chunks are only ever added in this class, and Reset leaves them in place, so they
        /// outlive a new InitialState.
        /// </summary>
        private SyncedHashtable<Int64, Chunk> FChunks = new SyncedHashtable<long, Chunk>();

        /// <summary>
        /// MoveTo and the first self update swap in a whole new WalkPath under FUpdateLock rather
        /// than editing the existing one.
        /// </summary>
        volatile WalkPath FUserPath = new WalkPath(5f);
        private object FUpdateLock = new object();

        SyncedHashtable<int, Player> FPlayers = new SyncedHashtable<int, Player>();
        SyncedHashtable<int, Enemy> FEnemies = new SyncedHashtable<int, Enemy>();

        /// <summary>
        /// Only the first own Player record after a reset places the local path. Later own records
        /// update colour, hit points and state but leave the path as MoveTo drives it.
        /// </summary>
        bool FIsFirstSelfUpdate = true;

        /// <summary>
        /// Runs forever. An exception in one tick is logged and the loop carries on with the next
        /// tick.
        /// </summary>
        private void Execute()
        {
            WorldTime.GetTimeNS();
            while (true)
            { 
                try 
	            {	        
                    Int64 LNow;

                    int LCurrentX;
                    int LCurrentY;

                    // Time and position are read in one locked step, so every entity in this tick
                    // is progressed against the same time and the same local position.
                    lock (FUpdateLock) 
			            {
                        LNow = WorldTime.GetTimeNS();
                        FUserPath.Progress(LNow);
                        LCurrentX = FUserPath.X;
                        LCurrentY = FUserPath.Y;
			            }

                    // Each entity is locked only while it is progressed, and it receives the local
                    // player's cell.
                    foreach (Player OPlayer in FPlayers.Values)
                    {
                        lock (OPlayer) 
			            { 
                            OPlayer.Progress(LNow, LCurrentX, LCurrentY);
			            }
                    }

                    foreach (Enemy OEnemy in FEnemies.Values)
                    {
                        lock (OEnemy)
                        {
                            OEnemy.Progress(LNow, LCurrentX, LCurrentY);
                        }
                    }

                    // Sleeps one millisecond so the loop does not spin without pause.
                    Thread.Sleep(1);
	            }	
	            catch (Exception ex)
	            {
	                Dev.Log(ex);
	            }
            }
        }

        /// <summary>
        /// One buffer may hold several messages back to back. Each case must read exactly the
        /// fields the server writes, in the server's order, or every message after it is read at
        /// the wrong offset.
        /// </summary>
        protected override void OnDataReceived(byte[] data)
        {
            ByteReader OReader = new ByteReader(data);

            PerfMon OPerfMon = new PerfMon();

            while (OReader.HasMoreData)
            {
                MessageType LMessageType = (MessageType)OReader.ReadByte();
                switch (LMessageType)
                {
                    case MessageType.InitialState:
                        // The seed is read before Reset, and Reset does not touch it, so it
                        // survives the reset.
                        FWorldSeed = OReader.ReadInt32();
                        Reset();
                        Ping();
                        break;
                    case MessageType.ServerTime:
                        // C# evaluates arguments left to right, so the first Int64 in the stream
                        // becomes the first argument.
                        WorldTime.SyncTimeTo(OReader.ReadInt64(), OReader.ReadInt64());
                        break;
                    case MessageType.Chunk:
                        Int64 LID = OReader.ReadInt64();
                        Int32 LX = OReader.ReadInt32();
                        Int32 LY = OReader.ReadInt32();

                        // If the chunk ID is already stored, the factory is not used and the
                        // existing chunk stays.
                        FChunks.AddIfNotExists(LID, () => { return new Chunk(this, LID, LX, LY); });
                        break;
                    case MessageType.Self:
                        // Must arrive before the own Player record, or that record is treated as a
                        // remote player.
                        FSelfID = OReader.ReadInt32();
                        break;
                    case MessageType.Player:
                        Int32 LClientID = OReader.ReadInt32();

                        Int32 LRed = OReader.ReadInt32();
                        Int32 LGreen = OReader.ReadInt32();
                        Int32 LBlue = OReader.ReadInt32();

                        Int32 LPlayerHitPoints = OReader.ReadInt32();
                        Int32 LPlayerMaxHitPoints = OReader.ReadInt32();

                        Int64 LChatMessageTime = OReader.ReadInt64();
                        String LChatMessage = OReader.ReadString();

                        Int64 LUserServerRecalcTime = OReader.ReadInt64();

                        Int32 LLastServerStartX = OReader.ReadInt32();
                        Int32 LLastServerStartY = OReader.ReadInt32();
                        Int32 LLastServerEndX = OReader.ReadInt32();
                        Int32 LLastServerEndY = OReader.ReadInt32();

                        Int64 LLastServerStartTime = OReader.ReadInt64();
                        Int64 LLastServerAttackTime = OReader.ReadInt64();

                        Direction LLastServerDirection = (Direction)OReader.ReadInt32();
                        AttackType LLastAttackType = (AttackType)OReader.ReadInt32();
                        Int64 LLastServerStateChangeTime = OReader.ReadInt64();
                        EntityState LLastEntityState = (EntityState)OReader.ReadInt32();

                        // The record describes the local player, so its values go into this
                        // object's fields rather than into FPlayers.
                        if (LClientID == FSelfID)
                        {
                            FRed = LRed;
                            FGreen = LGreen;
                            FBlue = LBlue;

                            FHitPoints = LPlayerHitPoints;
                            FMaxHitPoints = LPlayerMaxHitPoints;

                            FLastStateChange = LLastServerStateChangeTime;
                            FEntityState = LLastEntityState;
                            

                            if (FIsFirstSelfUpdate)
                            {
                                lock (FUpdateLock)
                                {
                                    // Rebuilds the path from the server's start cell, routes it to
                                    // the server's end cell, then sets its start time to the
                                    // server's so walking continues from that moment.
                                    FUserPath = new WalkPath(5f, LLastServerStartX, LLastServerStartY);
                                    FUserPath = CalculatePath(FUserPath, LLastServerEndX, LLastServerEndY);
                                    FUserPath.ResetStartTime(LLastServerStartTime);
                                }
                                FIsFirstSelfUpdate = false;
                            }
                        }
                        else
                        {
                            // A fresh Player is built on every record, but the instance returned
                            // by AddIfNotExists is the one that gets updated. A known ID therefore
                            // keeps its existing object, and the new one is dropped.
                            Player OPlayer = new Player(this);
                            OPlayer = FPlayers.AddIfNotExists(LClientID, () => { return OPlayer; });
                            OPlayer.Update(LClientID, LUserServerRecalcTime, LLastServerStartX, LLastServerStartY, LLastServerEndX, LLastServerEndY, LLastServerStartTime, LRed, LGreen, LBlue, LChatMessageTime, LChatMessage, LLastServerAttackTime, LLastServerDirection, LLastAttackType, LLastServerStateChangeTime, LLastEntityState, LPlayerHitPoints, LPlayerMaxHitPoints);
                        }

                        Console.WriteLine(LClientID + ", (" + FUserPath.StartX + "," + FUserPath.StartY + "), " + FUserPath.EndX + "," + FUserPath.EndY + "), (, self=" + FSelfID);
                        break;
                    case MessageType.RemovePlayer:
                        Int32 LRemoveClientID = OReader.ReadInt32();

                        FPlayers.Remove(LRemoveClientID);
                        break;
                    case MessageType.Enemy:
                        Int32 LEnemyID = OReader.ReadInt32();
                        // Enemy records carry a type byte after the ID and have no chat fields, so
                        // Update is given 0 and an empty string for chat.
                        Byte LEnemyType = OReader.ReadByte();

                        Int32 LEnemyRed = OReader.ReadInt32();
                        Int32 LEnemyGreen = OReader.ReadInt32();
                        Int32 LEnemyBlue = OReader.ReadInt32();

                        Int32 LEnemyHitPoints = OReader.ReadInt32();
                        Int32 LEnemyMaxHitPoints = OReader.ReadInt32();

                        Int64 LEnemyServerRecalcTime = OReader.ReadInt64();

                        Int32 LEnemyServerStartX = OReader.ReadInt32();
                        Int32 LEnemyServerStartY = OReader.ReadInt32();
                        Int32 LEnemyServerEndX = OReader.ReadInt32();
                        Int32 LEnemyServerEndY = OReader.ReadInt32();

                        Int64 LEnemyServerStartTime = OReader.ReadInt64();

                        Int64 LEnemyServerAttackTime = OReader.ReadInt64();

                        LudumDare.WorldState.Interface.Direction LEnemyServerDirection = (LudumDare.WorldState.Interface.Direction)OReader.ReadInt32();
                        AttackType LAttackType = (AttackType)OReader.ReadInt32();
                        Int64 LEnemyServerStateChangeTime = OReader.ReadInt64();
                        EntityState LEntityState = (EntityState)OReader.ReadInt32();

                        Enemy LEnemy = new Enemy(this, LEnemyType);
                        LEnemy = FEnemies.AddIfNotExists(LEnemyID, () => { return LEnemy; });
                        LEnemy.Update(LEnemyID, LEnemyServerRecalcTime, LEnemyServerStartX, LEnemyServerStartY, LEnemyServerEndX, LEnemyServerEndY, LEnemyServerStartTime, LEnemyRed, LEnemyGreen, LEnemyBlue, 0, "", LEnemyServerAttackTime, LEnemyServerDirection, LAttackType, LEnemyServerStateChangeTime, LEntityState, LEnemyHitPoints, LEnemyMaxHitPoints);

                        break;
                    case MessageType.RemoveEnemy:
                        Int32 LRemoveEnemyID = OReader.ReadInt32();

                        FEnemies.Remove(LRemoveEnemyID);
                        break;
                    
                }
            }
            
            // Ready turns true at the end of any buffer once a chunk exists. Because Reset keeps
            // chunks, a buffer holding InitialState ends with Ready true again if chunks were
            // already stored.
            if (FChunks.Count > 0)
            {
                FReady = true;
            }
        }

        /// <summary>
        /// Straight-line distance, for example from (0,0) to (3,4) it gives 5.
        /// </summary>
        private double Dist(Point a, Point b)
        {
            double x = b.X - a.X;
            double y = b.Y - a.Y;

            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Bresenham line walk that includes both ends. Steep lines swap x and y, and the ends are
        /// swapped when needed so x rises, so points can come out in order from end to begin. For
        /// (0,0) to (4,2): deltaX=4, deltaY=2, error starts at 2, and the points are
        /// (0,0),(1,0),(2,1),(3,1),(4,2).
        /// </summary>
        private IEnumerable<Point> BresLineOrig(Point begin, Point end)
        {
            {
                int x0 = begin.X;
                int x1 = end.X;
                int y0 = begin.Y;
                int y1 = end.Y;

                bool steep = (Math.Abs(y1 - y0) > Math.Abs(x1 - x0));
                if (steep)
                {
                    int swap = x0;
                    x0 = y0;
                    y0 = swap;

                    swap = x1;
                    x1 = y1;
                    y1 = swap;
                }
                if (x0 > x1)
                {
                    int swap = x0;
                    x0 = x1;
                    x1 = swap;

                    swap = y0;
                    y0 = y1;
                    y1 = swap;
                }

                int deltaX = x1 - x0;
                int deltaY = Math.Abs(y1 - y0);
                int error = deltaX / 2;
                int yStep = ((y0 < y1) ? 1 : -1);
                int y = y0;

                for (int x = x0; x <= x1; x++)
                {
                    yield return new Point((steep ? y : x), (steep ? x : y));
                    error -= deltaY;
                    if (error < 0) { y += yStep; error += deltaX; }
                }
            }
        }

        /// <summary>
        /// Translates both world points into one view built at (0,0) and walks the line between
        /// them. Any cell equal to 0, the endpoints included, blocks sight and gives -1. Otherwise
        /// the result is the straight-line distance in world units.
        /// </summary>
        public float CalculateLineOfSight(Point from, Point to)
        {
            PathFindingView OView = new PathFindingView(this, 0, 0);

            foreach (Point OPoint in BresLineOrig(OView.Translate(from.X, from.Y), OView.Translate(to.X, to.Y)))
            {
                if (OView[OPoint.X, OPoint.Y] == 0)
                {
                    return -1;
                }
            }
            return (float)Dist(from, to);
        }

        

        /// <summary>
        /// Builds a view around the current position and works in its coordinates. When the target
        /// cell is 0, or no path is found, it returns the same currentPath object, which MoveTo
        /// uses as its signal that nothing changed.
        /// </summary>
        public WalkPath CalculatePath(WalkPath currentPath, int x, int y)
        {
            PathFindingView OView = new PathFindingView(this, currentPath.X, currentPath.Y);
            
            Point OEndPoint = OView.Translate(x, y);

            if (OView[OEndPoint.X, OEndPoint.Y] == 0)
                return currentPath;

            // Diagonal A* with a Manhattan heuristic. SearchLimit caps the work done on far or
            // unreachable targets.
            PathFinderFast OPathFinder = new PathFinderFast(OView)
	        {
                 Formula = HeuristicFormula.Manhattan, 
                 Diagonals = true, 
                 HeavyDiagonals = true, 
                 HeuristicEstimate = 2, 
                 PunishChangeDirection = false, 
                 TieBreaker = false, 
                 SearchLimit = 50000, 
                 DebugProgress = false, 
                 ReopenCloseNodes = true,
                 DebugFoundPath = true
	        };

            List<PathFinderNode> OPoints = OPathFinder.FindPath(OView.Translate(currentPath.X, currentPath.Y), OEndPoint);
            if (OPoints != null)
            { 
                // The new path continues from where the current path stands now. Nodes are added
                // in the reverse of the order FindPath returns them and are translated back to
                // world cells.
                WalkPath OResult = currentPath.NextWalkPath(WorldTime.GetTimeNS());
                foreach (PathFinderNode ONode in Enumerable.Reverse(OPoints))
                {
                    OResult.AddPoint(OView.TranslateBack(ONode.X, ONode.Y));
                }

                return OResult;

            }
            return currentPath;
        }

        public void MoveTo(int x, int y)
        {
            // Under the lock that Execute progresses the path with.
            lock (FUpdateLock)
            {
                // Asking again for the current destination does nothing and sends nothing.
                if (FUserPath.EndX == x && FUserPath.EndY == y)
                    return;

                WalkPath OPath = CalculatePath(FUserPath, x, y);

                // Reference comparison: only a newly built path is adopted and sent to the server.
                if (OPath != FUserPath)
                {
                    FUserPath = OPath;
                    SendMoveTo(x, y);
                }
            }
        }

        Int64 FLastAttackTime;
        Int64 FLastMateTime;
        Direction FAttackDirection;

        public void Attack(int x, int y)
        {
            // Attacks less than 0.3 seconds apart are ignored before any state changes.
            if (TimeSinceLastAttack < 0.3)
                return;

            lock (FUpdateLock)
            {
                // The facing direction is updated even when no target is found at the cell.
                FAttackDirection = WalkPath.CalcDirection(new Point(FUserPath.X, FUserPath.Y), new Point(x, y));
            }

            FLastAttackTime = WorldTime.GetTimeNS();
            // Only the first entity at the cell is used, searching players before enemies.
            Entity OTarget = GetEntities(x, y).FirstOrDefault();

            if (OTarget == null)
            {
                // With no target, the attack time goes back to 0, the same value Reset uses.
                FLastAttackTime = 0;
            }
            else if (OTarget is LudumDare.WorldState.Interface.IEnemy)
            {
                // Enemies are shot, and any other entity at the cell gets a Mate attack.
                FAttackType = AttackType.Shoot;
            }
            else
            {
                // The attack type changes to Mate before the 10-second mating cooldown is checked,
                // so a blocked attempt still leaves Mate as the attack type.
                FAttackType = AttackType.Mate;
                if (WorldTime.DeltaTimeS(FLastMateTime) < 10)
                {
                    FLastAttackTime = 0;
                    return;
                }
                FLastMateTime = WorldTime.GetTimeNS();
            }
            if (OTarget != null)
            {
                SendAttack(OTarget.ID);
            }
        }

        LudumDare.WorldState.Interface.AttackType FAttackType = LudumDare.WorldState.Interface.AttackType.Shoot;

        Int64 FLastStateChange;
        LudumDare.WorldState.Interface.EntityState FEntityState = LudumDare.WorldState.Interface.EntityState.Normal;

        int FViewWidth;
        int FViewHeight;

        /// <summary>
        /// Stored only for CurrentView, which passes it to WorldView.
        /// </summary>
        public void SetScreenSize(int width, int height)
        {
            FViewWidth = width;
            FViewHeight = height;
        }

        /// <summary>
        /// Packs x into the low 32 bits and y into the high 32 bits, using their raw bit patterns,
        /// so x=-1 becomes 0xFFFFFFFF. For x=1, y=2 the ID is 8589934593. The pair (0,0) is
        /// replaced by 100000000 in both halves before packing.
        /// </summary>
        public Int64 ChunkIDFromPosition(int x, int y)
        {
            UInt64 LLowerHalf = (UInt32)x;
            UInt64 LUpperHalf = (UInt32)y;
            if ((LLowerHalf == 0) && (LUpperHalf == 0))
            {
                LLowerHalf = 100000000;
                LUpperHalf = 100000000;
            }
            return ((Int64)LLowerHalf) | ((Int64)LUpperHalf << 32);
        }
        
        public double TimeSinceLastAttack
        {
            get { return WorldTime.DeltaTimeS(FLastAttackTime); }
        }
        public Direction AttackDirection
        {
            get { return FAttackDirection; }
        }
        public double TimeSinceLastStateChange
        {
            get { return WorldTime.DeltaTimeS(FLastStateChange); }
        }
        public double TimeSinceLastMating
        {
            get { return WorldTime.DeltaTimeS(FLastMateTime); }
        }
        public LudumDare.WorldState.Interface.AttackType AttackType
        {
            get { return FAttackType; }
        }
        public LudumDare.WorldState.Interface.EntityState EntityState
        {
            get { return FEntityState; }
        }
        int FHitPoints = 100;
        public int HitPoints { get { return FHitPoints; } }
        int FMaxHitPoints = 100;
        public int MaxHitPoints { get { return FMaxHitPoints; } }
        /// <summary>
        /// The coordinates go straight into ChunkIDFromPosition, so they must be the same chunk
        /// coordinates the server used to build the ID.
        /// </summary>
        public Chunk GetChunk(int x, int y)
        {
            return FChunks[ChunkIDFromPosition(x, y)];
        }

        /// <summary>
        /// Lazy and exact-cell: it yields players first, then enemies. The local player is never
        /// yielded because it is not stored in FPlayers.
        /// </summary>
        public IEnumerable<Entity> GetEntities(int x, int y)
        {
            foreach (Player OPlayer in FPlayers.Values)
            {
                if (OPlayer.X == x && OPlayer.Y == y)
                {
                    yield return OPlayer;
                }
            }

            foreach (Enemy OEnemy in FEnemies.Values)
            {
                if (OEnemy.X == x && OEnemy.Y == y)
                {
                    yield return OEnemy;
                }
            }
        }

        /// <summary>
        /// The whole snapshot is taken under FUpdateLock, so position, fraction, direction and
        /// active flag all come from one state of the path.
        /// </summary>
        public IWorldView CurrentView
        {
            get
            {
                IWorldView OView;
                lock (FUpdateLock)
                {
                    OView = new WorldView(this, FSelfID, FUserPath.X, FUserPath.Y, FViewWidth, FViewHeight, FUserPath.FractionX, FUserPath.FractionY, FUserPath.Direction, FUserPath.Active, FRed, FGreen, FBlue, FChatMessageTime, FChatMessage);
                }
                return OView;
            }
        }

        int FWorldSeed;
        public int WorldSeed { get { return FWorldSeed; } }

        /// <summary>
        /// Written by the receive path and read through Ready, possibly from other threads.
        /// </summary>
        volatile bool FReady;

        public bool Ready
        {
            get { return FReady; }
        }

        private Thread FThread;
        private int FSelfID;

        private int FRed;
        private int FGreen;
        private int FBlue;

        /// <summary>
        /// An opaque slot that this class stores and returns but never reads.
        /// </summary>
        private object FClientData;
        public object ClientData
        {
            get { return FClientData; }
            set { FClientData = value; }
        }
    }
}
