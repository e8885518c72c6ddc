/*
 * Checks GameManager's mode switching and the F12 screenshot path, including a save that fails.
 * Manager builds its first mode through the test's First callback and can be bounded in time. Mode
 * logs each lifecycle call and passes updates and draws to callbacks. It also exposes the
 * protected screenshot fields and Quit. Tests that press keys through InputFeed reset it before
 * and after, and run in a collection without parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Galsavel.Framework;
using Galsavel.Framework.Xna;
using Microsoft.Xna.Framework.Input;
using Xunit;
using XnaColor = Microsoft.Xna.Framework.Color;

namespace Tests.Galsavel
{
    /// <summary>Tests that feed the stand-in's global input state or open its window run one at a time.</summary>
    [CollectionDefinition("Galsavel input", DisableParallelization = true)]
    public class InputCollection
    {
    }

    [Collection("Galsavel input")]
    public class GameLoopTests
    {
        /// <summary>
        /// The screenshot test expects a 64 x 48 image, the size passed to the base here.
        /// </summary>
        private class Manager : GameManager
        {
            public Func<Manager, GameMode> First;

            public Manager() : base(64, 48) { }

            /// <summary>
            /// The test's First callback decides which mode starts.
            /// </summary>
            protected override void ActivateDefaultMode()
            {
                SwitchMode(First(this));
            }

            /// <summary>Runs the game, exiting it after 20 s should it hang.</summary>
            public void RunBounded()
            {
                // Disposing the timer after Run returns cancels the pending Exit.
                using (new Timer(_ => Exit(), null, 20000, Timeout.Infinite))
                    Run();
            }
        }

        private class Mode : GameMode
        {
            public string Name;
            public List<string> Log;
            public int Frames;
            public Action<Mode> OnUpdate;
            public Action<Mode> OnDraw;

            /// <summary>
            /// Each mode writes into the log list it is given, so two modes can share one sequence.
            /// </summary>
            public Mode(GameManager manager, string name, List<string> log) : base(manager)
            {
                Name = name;
                Log = log;
            }

            public GameManager Manager { get { return manager; } }
            /// <summary>
            /// The screenshot goes out as PNG under this name.
            /// </summary>
            public void SetScreenshot(string name) { screenshotName = name; screenshotPng = true; }
            public void Exit() { Quit(); }

            public override void LoadContent(TimeSpan totalGameTime) { Log.Add(Name + " load"); }
            public override void UnloadContent() { Log.Add(Name + " unload"); }

            public override void Update(TimeSpan totalGameTime)
            {
                base.Update(totalGameTime);
                Frames++;
                Log.Add(Name + " update");
                OnUpdate?.Invoke(this);
            }

            public override void Draw(TimeSpan totalGameTime)
            {
                // OnDraw runs before the base draw, so what it writes into the bound target is in
                // place for that draw.
                OnDraw?.Invoke(this);
                base.Draw(totalGameTime);
            }
        }

        [Fact]
        public void RunSwitchesModesOnTheNextUpdateAndExits()
        {
            var log = new List<string>();
            var game = new Manager();
            game.First = m =>
            {
                var a = new Mode(m, "A", log);
                // On A's second update, B replaces it and exits on its own first update.
                a.OnUpdate = x => { if (x.Frames == 2) m.SwitchMode(new Mode(m, "B", log) { OnUpdate = b => b.Exit() }); };
                return a;
            };
            game.RunBounded();

            // A gets no third update, and A unloads before B loads, so a switch takes effect
            // before the next update.
            Assert.Equal(new[] { "A load", "A update", "A update", "A unload", "B load", "B update", "B unload" }, log);
        }

        [Fact]
        public void F12SavesTheScreenshotTargetUnderScreenshots()
        {
            // A unique name, so files from other runs never match the pattern.
            string name = "galsavel-test-" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "screenshots");
            // Gives no files until the screenshots folder exists.
            Func<string[]> shots = () => Directory.Exists(folder) ? Directory.GetFiles(folder, name + "*.png") : new string[0];
            InputFeed.Reset();
            var game = new Manager();
            game.First = m =>
            {
                var mode = new Mode(m, "A", new List<string>());
                mode.SetScreenshot(name);
                mode.OnUpdate = x =>
                {
                    // A full F12 press: down on frame 1 and up on frame 2.
                    if (x.Frames == 1) InputFeed.KeyDown(Keys.F12);
                    if (x.Frames == 2) InputFeed.KeyUp(Keys.F12);
                    if (shots().Length > 0) x.Exit();
                };
                // Whatever the frame draws into the bound target is what the screenshot holds.
                mode.OnDraw = x =>
                {
                    var target = x.GraphicsDevice.GetRenderTargets();
                    // Returns when no render target is bound.
                    if (target.Length == 0) return;
                    var red = new XnaColor[64 * 48];
                    for (int i = 0; i < red.Length; i++) red[i] = new XnaColor(255, 0, 0);
                    ((Microsoft.Xna.Framework.Graphics.Texture2D)target[0].RenderTarget).SetData(red);
                };
                return mode;
            };
            try
            {
                game.RunBounded();
                // Exactly one file may match.
                string file = Assert.Single(shots());
                // The save thread may still be writing the file it created.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        using (var bmp = new Bitmap(file))
                        {
                            Assert.Equal(new Size(64, 48), bmp.Size);
                            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.GetPixel(10, 10).ToArgb());
                        }
                        break;
                    }
                    catch (ArgumentException) when (i < 50)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                foreach (string f in shots()) File.Delete(f);
                InputFeed.Reset();
            }
        }

        [Fact]
        public void AScreenshotThatCannotBeSavedIsLoggedAndTheGameRunsOn()
        {
            // a file where the screenshot's folder should be: nothing can be written there
            string blocked = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "screenshots", "galsavel-blocked-" + Guid.NewGuid().ToString("N"));
            string log = Path.Combine(Path.GetTempPath(), "galsavel-blocked-" + Guid.NewGuid().ToString("N") + ".log");
            // Creates the screenshots folder, then puts an empty file where the screenshot's
            // subfolder name points.
            Directory.CreateDirectory(Path.GetDirectoryName(blocked));
            File.WriteAllText(blocked, "");
            Dev.SetDebugPath(log);
            InputFeed.Reset();
            var game = new Manager();
            int frames = 0;
            game.First = m =>
            {
                var mode = new Mode(m, "A", new List<string>());
                // The name places the shot inside that file's path, so the folder cannot be
                // created.
                mode.SetScreenshot(Path.Combine(Path.GetFileName(blocked), "shot"));
                mode.OnUpdate = x =>
                {
                    if (x.Frames == 1) InputFeed.KeyDown(Keys.F12);
                    if (x.Frames == 2) InputFeed.KeyUp(Keys.F12);
                    // Exiting on frame 30 shows that updates went on after the failed save.
                    if ((frames = x.Frames) == 30) x.Exit();
                };
                return mode;
            };
            try
            {
                game.RunBounded();
                Assert.Equal(30, frames);
                // Polls up to about 5 s for the debug log to name the blocked path, since the save
                // may run on its own thread.
                for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllText(log).Contains(Path.GetFileName(blocked))); i++)
                    Thread.Sleep(100);
                Assert.Contains("IOException", File.ReadAllText(log));
            }
            finally
            {
                Dev.SetDebugPath(string.Empty);
                File.Delete(log);
                File.Delete(blocked);
                InputFeed.Reset();
            }
        }
    }
}
