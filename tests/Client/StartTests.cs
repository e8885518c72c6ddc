/*
 * Runs a full ClientGame window against a GameWorld server. It clicks the screen position of a
 * reachable tile through InputFeed and passes once the server log shows a move to that tile. The
 * Game subclass runs the test's callback after each update. That callback times the clicks from
 * the server's login log line and exits the game when the move appears.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LudemDare.Client;
using LudemDare.Client.Protocol;
using GameTime = Microsoft.Xna.Framework.GameTime;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// Shares the Galsavel input collection, which turns off parallel runs, because InputFeed is
    /// global state.
    /// </summary>
    [Collection("Galsavel input")]
    public class StartTests
    {
        /// <summary>
        /// Calls OnUpdate after each base update, so the callback sees every frame's state.
        /// </summary>
        private class Game : ClientGame
        {
            public Action<Game> OnUpdate;

            public Game(int port) : base("127.0.0.1", port) { }

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                OnUpdate(this);
            }
        }

        [Fact]
        public void ALeftClickInTheWindowMovesToTheTileUnderTheCursor()
        {
            using (GameWorld world = new GameWorld())
            {
                Point spawn = world.Server.World.FreeTileNear(0, 0, 0);
                WalkPath start = new WalkPath(5f, spawn.X, spawn.Y);
                // Picks a tile at least two tiles from the spawn and at most five away that the
                // server's path finder reaches. A reachable tile yields a path other than start.
                Point target = GameWorld.Find(spawn, p => Math.Max(Math.Abs(p.X - spawn.X), Math.Abs(p.Y - spawn.Y)) >= 2 && world.Server.World.CalculatePath(start, p.X, p.Y) != start, 5).First();
                // The text the server logs for a move to the target.
                string move = " to " + target.X + "," + target.Y;

                // The window is 800 x 600 with the player's 32-pixel tile in its middle.
                int x = 400 + (target.X - spawn.X) * 32, y = 300 + (target.Y - spawn.Y) * 32;
                Stopwatch sinceLogin = new Stopwatch();
                int frame = 0;
                Game game = new Game(world.Server.Port);
                game.OnUpdate = g =>
                {
                    if (world.Count(move) > 0)
                        g.Exit();
                    // Starts the stopwatch at the first login line; later Start calls leave it
                    // running.
                    if (world.Count("LOGIN") > 0)
                        sinceLogin.Start();
                    // The first click after the window shows is discarded, so click until it moves.
                    if (sinceLogin.ElapsedMilliseconds > 500 && ++frame % 10 < 2)
                    {
                        InputFeed.MouseMove(x, y);
                        // Two frames in every ten: the button goes down on frame % 10 == 0 and up
                        // on the next frame.
                        InputFeed.MouseButton(MouseButtons.Left, frame % 10 == 0);
                    }
                };
                // Resets input before and after, so pressed buttons do not leak into other tests
                // in the collection.
                InputFeed.Reset();
                try
                {
                    // Exits the game after 20 s if no move is logged, and the assert below then
                    // fails.
                    using (new System.Threading.Timer(_ => game.Exit(), null, 20000, Timeout.Infinite))
                        game.Run();
                }
                finally
                {
                    InputFeed.Reset();
                }

                Assert.True(world.Count(move) > 0);
            }
        }
    }
}
