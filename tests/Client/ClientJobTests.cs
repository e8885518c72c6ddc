/*
 * Runs a client and server together for each test: every test gets a fresh GameWorld, joins
 * clients to its server and disposes it afterwards. The tests cover login and the chunks loaded
 * around the spawn, clock sync from pings, and chunks that client and server generate from the
 * same seed and ID. They also cover moving, seeing other players and the enemy, attacking and
 * mating, chat and revive, line of sight, and the tiles of the current view. Updates arrive
 * asynchronously, so most checks wait through GameWorld.WaitFor. W.Count, checked against message
 * names such as LOGIN, MOVE, ATTACK and Mate, is how the tests tell how many messages of a kind
 * were sent.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Galsavel.Framework.Random;
using LudemDare.Client.Protocol;
using LudumDare.Server.WorldState;
using LudumDare.WorldState.Interface;
using Quavono.Framework;
using Xunit;

namespace Tests.Client
{
    // One test per job of the client, each against its own server stand-in.
    public class ClientJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so no test shares a world with another.
        /// </summary>
        private readonly GameWorld W = new GameWorld();

        public void Dispose()
        {
            W.Dispose();
        }

        private static Point Position(ClientWorldState client)
        {
            IWorldView view = client.CurrentView;
            return new Point(view.X, view.Y);
        }

        [Fact]
        public void LogsInAndBecomesReadyWithTheChunksAroundTheSpawn()
        {
            ClientWorldState client = W.Join();

            Assert.Equal(W.Server.World.FreeTileNear(0, 0, 0), Position(client));
            Assert.Equal(GameWorld.Seed, client.WorldSeed);
            // The 3 × 3 chunks around chunk 0,0 are loaded, while chunk 2,0, two chunks away, is
            // not.
            for (int cy = -1; cy <= 1; cy++)
                for (int cx = -1; cx <= 1; cx++)
                    Assert.NotNull(client.GetChunk(cx, cy));
            Assert.Null(client.GetChunk(2, 0));
            Assert.Equal(1, W.Count("LOGIN"));
        }

        [Fact]
        public void ClockSyncsFromPing()
        {
            W.Join();

            GameWorld.WaitFor(() => W.Count("PING") > 0);
            // The client's clock must be within ±50 ms (50,000,000 ns) of the server's.
            Assert.InRange(WorldTime.GetTimeNS() - GameServer.Server.Now, -50000000L, 50000000L);
            // near because a ServerTime reply was taken, not because the machine has been up as long as the server
            Func<string, object> field = name => typeof(WorldTime).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Reads the private statics through reflection: either of them shows that at least one
            // ping offset was recorded.
            Assert.True((bool)field("FLooped") || (int)field("FOffsetIndex") > 0);
        }

        [Fact]
        public void ChunksOfOneSeedAndIdAreEqualAndHaveWallsWithDoors()
        {
            ClientWorldState client = W.Join();
            Chunk chunk = client.GetChunk(0, 0);
            Chunk elsewhere = W.Server.World.GetChunk(0, 0);

            // The two chunks are separate objects, yet every one of the 64 × 64 tiles must match.
            Assert.NotSame(chunk, elsewhere);
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    Assert.Equal(chunk[x, y].Type, elsewhere[x, y].Type);
                    Assert.Equal(chunk[x, y].Variation, elsewhere[x, y].Variation);
                }

            // the buildings are drawn first from the chunk's generator
            MersenneTwister rnd = new MersenneTwister(SeedGenerator.GetSeed(GameWorld.Seed, chunk.ID));
            for (int i = 0; i < 4; i++)
            {
                Building building = new Building(rnd, rnd.Next(1, 4), i % 2 * 32, i / 2 * 32, 32, 32, 11);
                foreach (Section section in building.Sections)
                    Assert.Equal(0, chunk[section.Rectangle.X, section.Rectangle.Y].Passability);
                foreach (Point door in building.Doors)
                    Assert.Equal(1, chunk[door.X, door.Y].Passability);
            }
        }

        [Fact]
        public void MoveToWalksToAReachableTileAndIgnoresOneInAWall()
        {
            ClientWorldState client = W.Join();
            Point start = Position(client);
            Point target = GameWorld.Reachable(client, start, 4);
            Point wall = GameWorld.Find(start, p => GameWorld.TileAt(client, p.X, p.Y).Type == TileType.StoneWall).First();

            IWorldView view = client.CurrentView;
            // MoveTo takes offsets from the player; a target inside a wall is ignored and leaves
            // the view inactive.
            view.MoveTo(wall.X - start.X, wall.Y - start.Y);
            Assert.False(client.CurrentView.Active);
            view.MoveTo(target.X - start.X, target.Y - start.Y);
            GameWorld.WaitFor(() => Position(client) == target);

            // The server must record the move to the target exactly once, and exactly one MOVE
            // must be sent.
            GameWorld.WaitFor(() => W.Count(" to " + target.X + "," + target.Y) == 1);
            Assert.Equal(1, W.Count("MOVE"));
        }

        [Fact]
        public void OtherPlayersAndTheEnemyShowWalkAndGo()
        {
            ClientWorldState a = W.Join(), b = W.Join();
            Point spawn = Position(b);
            int id = b.CurrentView.ID;

            GameWorld.WaitFor(() => a.GetEntities(spawn.X, spawn.Y).Any(e => e is IPlayer && e.ID == id));
            // Exactly one enemy is within 8 tiles of the spawn, and its type is 1.
            Entity enemy = GameWorld.Around(a, spawn, 8).Single(e => e.IsEnemy);
            Assert.True(enemy is IEnemy);
            Assert.Equal(1, enemy.Type);

            Point target = GameWorld.Reachable(b, spawn, 4);
            b.CurrentView.MoveTo(target.X - spawn.X, target.Y - spawn.Y);
            GameWorld.WaitFor(() => a.GetEntities(target.X, target.Y).Any(e => e.ID == id));
            Assert.False(a.GetEntities(spawn.X, spawn.Y).Any());

            // a third player that logs in and leaves
            using (System.Net.Sockets.TcpClient raw = new System.Net.Sockets.TcpClient("127.0.0.1", W.Server.Port))
            {
                ByteBuilder bb = new ByteBuilder();
                bb.Append((short)1);
                bb.Append((byte)MessageType.Login);
                bb.Append(Guid.NewGuid());
                byte[] login = bb.ToArray(true);
                raw.GetStream().Write(login, 0, login.Length);
                GameWorld.WaitFor(() => a.GetEntities(spawn.X, spawn.Y).Any(e => e is Player));
            }
            GameWorld.WaitFor(() => !a.GetEntities(spawn.X, spawn.Y).Any());
        }

        [Fact]
        public void AttackShootsTheEnemyUntilItGoesAndMatesAPlayer()
        {
            ClientWorldState a = W.Join();
            IWorldView view = a.CurrentView;
            Point me = Position(a);
            Entity enemy = null;
            GameWorld.WaitFor(() => (enemy = GameWorld.Around(a, me, 8).FirstOrDefault(e => e.IsEnemy)) != null);
            Point at = new Point(enemy.X, enemy.Y);

            view.Attack(at.X - me.X, at.Y - me.Y);
            // The second attack comes within 0.3 s of the first, so only one ATTACK is counted.
            view.Attack(at.X - me.X, at.Y - me.Y); // within 0.3 s: not sent
            Assert.Equal(AttackType.Shoot, a.CurrentView.AttackType);
            Assert.Equal(WalkPath.CalcDirection(me, at), a.CurrentView.ShootingDirection);
            Assert.NotEqual(Direction.None, a.CurrentView.ShootingDirection);
            // The first shot leaves the enemy at 20 hit points; the two later shots remove it from
            // its tile.
            GameWorld.WaitFor(() => enemy.HitPoints == 20);
            W.Fence(a);
            Assert.Equal(1, W.Count("ATTACK"));
            for (int shot = 0; shot < 2; shot++)
            {
                GameWorld.WaitFor(() => a.TimeSinceLastAttack >= 0.3);
                view.Attack(at.X - me.X, at.Y - me.Y);
            }
            GameWorld.WaitFor(() => !a.GetEntities(at.X, at.Y).Any());

            // b spawns on a's tile, so attacking offset 0,0 becomes a mating, which takes b from
            // 100 to 90.
            ClientWorldState b = W.Join(); // on the same spawn tile
            GameWorld.WaitFor(() => a.GetEntities(me.X, me.Y).Any());
            GameWorld.WaitFor(() => a.TimeSinceLastAttack >= 0.3);
            view.Attack(0, 0);
            Assert.Equal(AttackType.Mate, a.CurrentView.AttackType);
            GameWorld.WaitFor(() => b.CurrentView.HitPoints == 90);
            GameWorld.WaitFor(() => a.TimeSinceLastAttack >= 0.3);
            view.Attack(0, 0); // within the 10 s between matings: not sent
            W.Fence(a);
            Assert.Equal(1, W.Count("Mate"));
        }

        [Fact]
        public void ChatShowsAndReviveRestoresHitPoints()
        {
            ClientWorldState a = W.Join(), b = W.Join();
            Point spawn = Position(b);

            // The chat message shows on the sender at once and later reaches the other client's
            // copy of b.
            b.CurrentView.SendChatMessage("hello");
            Assert.Equal("hello", b.CurrentView.ChatMessage);
            Assert.True(b.CurrentView.ShowChatMessage);
            GameWorld.WaitFor(() => a.GetEntities(spawn.X, spawn.Y).Any(e => e.ChatMessage == "hello" && e.ShowChatMessage));

            a.CurrentView.Attack(0, 0);
            GameWorld.WaitFor(() => b.CurrentView.HitPoints == 90);
            b.Revive();
            GameWorld.WaitFor(() => b.CurrentView.HitPoints == 100);
        }

        [Fact]
        public void LineOfSightIsCutByAWall()
        {
            ClientWorldState client = W.Join();
            Func<int, int, bool> free = (x, y) => GameWorld.Free(client, x, y);
            // The wall is a blocked tile with free tiles to its left and right; the open tile
            // starts a diagonal of three free tiles.
            Point wall = GameWorld.Find(Position(client), p => !free(p.X, p.Y) && free(p.X - 1, p.Y) && free(p.X + 1, p.Y)).First();
            Point open = GameWorld.Find(Position(client), p => free(p.X, p.Y) && free(p.X + 1, p.Y + 1) && free(p.X + 2, p.Y + 2)).First();

            // A blocked line gives −1, and two diagonal steps give √8 ≈ 2.83, compared to 5
            // decimal places.
            Assert.Equal(-1, client.CalculateLineOfSight(new Point(wall.X - 1, wall.Y), new Point(wall.X + 1, wall.Y)));
            Assert.Equal(Math.Sqrt(8), client.CalculateLineOfSight(open, new Point(open.X + 2, open.Y + 2)), 5);
        }

        [Fact]
        public void CurrentViewGivesTheTilesAroundThePlayer()
        {
            ClientWorldState client = W.Join();
            IWorldView view = client.CurrentView;

            // The view is indexed by offset from the player, and the whole 81 × 81 square around
            // it must match the client's tiles.
            for (int dy = -40; dy <= 40; dy++)
                for (int dx = -40; dx <= 40; dx++)
                {
                    TileState tile = GameWorld.TileAt(client, view.X + dx, view.Y + dy);
                    Assert.Equal(tile.Type, view[dx, dy].Type);
                    Assert.Equal(tile.Variation, view[dx, dy].Variation);
                }
            // Offset 200 lies past the loaded chunks and gives TileType.None.
            Assert.Equal(TileType.None, view[200, 0].Type);
        }
    }
}
