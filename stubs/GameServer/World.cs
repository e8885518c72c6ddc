/*
 * Stand-in for the game's server: its world. It generates the client's own chunks from the world
 * seed (so both sides see the same walls) and finds paths over them the way the client does, so
 * the server knows where a walking entity is now. The members of ILDWorldState that only a client
 * has are not supported.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Algorithms;
using LudemDare.Client.Protocol;
using LudumDare.WorldState.Interface;

namespace GameServer
{
    public class World : ILDWorldState
    {
        private Dictionary<long, Chunk> FChunks = new Dictionary<long, Chunk>();

        public World(int seed)
        {
            WorldSeed = seed;
        }

        public int WorldSeed { get; private set; }

        // the same id as ClientWorldState.ChunkIDFromPosition
        public static long ChunkID(int x, int y)
        {
            ulong lower = (uint)x;
            ulong upper = (uint)y;
            if (lower == 0 && upper == 0)
            {
                lower = 100000000;
                upper = 100000000;
            }
            return (long)lower | ((long)upper << 32);
        }

        // chunk cx holds the world columns cx * 64 - 32 up to cx * 64 + 31
        public static int ChunkOf(int position)
        {
            return (int)Math.Floor((position + 32) / 64.0);
        }

        public Chunk GetChunk(int x, int y)
        {
            lock (FChunks)
            {
                long id = ChunkID(x, y);
                Chunk chunk;
                if (!FChunks.TryGetValue(id, out chunk))
                {
                    chunk = new Chunk(this, id, x, y);
                    FChunks.Add(id, chunk);
                }
                return chunk;
            }
        }

        public TileState Tile(int x, int y)
        {
            return GetChunk(ChunkOf(x), ChunkOf(y))[x + 32 - ChunkOf(x) * 64, y + 32 - ChunkOf(y) * 64];
        }

        // the passable tile nearest to (x, y), searched ring by ring
        public Point FreeTileNear(int x, int y, int minDistance)
        {
            for (int r = minDistance; ; r++)
                for (int dy = -r; dy <= r; dy++)
                    for (int dx = -r; dx <= r; dx++)
                        if (Math.Max(Math.Abs(dx), Math.Abs(dy)) == r && Tile(x + dx, y + dy).Passability > 0)
                            return new Point(x + dx, y + dy);
        }

        public WalkPath CalculatePath(WalkPath currentPath, int x, int y)
        {
            PathFindingView view = new PathFindingView(this, currentPath.X, currentPath.Y);
            Point end = view.Translate(x, y);
            if (end.X < 0 || end.Y < 0 || end.X > view.MaxX || end.Y > view.MaxY || view[end.X, end.Y] == 0)
                return currentPath;

            PathFinderFast finder = new PathFinderFast(view)
            {
                Formula = HeuristicFormula.Manhattan,
                Diagonals = true,
                HeavyDiagonals = true,
                HeuristicEstimate = 2,
                SearchLimit = 50000,
                ReopenCloseNodes = true
            };
            List<PathFinderNode> nodes = finder.FindPath(view.Translate(currentPath.X, currentPath.Y), end);
            if (nodes == null)
                return currentPath;

            WalkPath result = currentPath.NextWalkPath(Server.Now);
            foreach (PathFinderNode node in Enumerable.Reverse(nodes))
                result.AddPoint(view.TranslateBack(node.X, node.Y));
            return result;
        }

        public void MoveTo(int x, int y) { throw new NotSupportedException(); }
        public void Attack(int x, int y) { throw new NotSupportedException(); }
        public IEnumerable<Entity> GetEntities(int x, int y) { throw new NotSupportedException(); }
        public float CalculateLineOfSight(Point from, Point to) { throw new NotSupportedException(); }
        public object ClientData { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public double TimeSinceLastAttack { get { throw new NotSupportedException(); } }
        public void SendChatMessage(string message) { throw new NotSupportedException(); }
        public Direction AttackDirection { get { throw new NotSupportedException(); } }
        public EntityState EntityState { get { throw new NotSupportedException(); } }
        public AttackType AttackType { get { throw new NotSupportedException(); } }
        public double TimeSinceLastStateChange { get { throw new NotSupportedException(); } }
        public int HitPoints { get { throw new NotSupportedException(); } }
        public int MaxHitPoints { get { throw new NotSupportedException(); } }
    }
}
