// Stands in for XNA 4.0's Microsoft.Xna.Framework.Game. Not a renderer: Run opens a WinForms
// window of the preferred back-buffer size, calls Initialize (whose base calls LoadContent), then
// Update and Draw on a timer with advancing game time until Exit, then UnloadContent. The window's
// key and mouse events feed Input.InputFeed, which Keyboard and Mouse read.
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Timer = System.Windows.Forms.Timer;

namespace Microsoft.Xna.Framework
{
    public class Game
    {
        private Form window;
        private volatile bool exitRequested;
        private volatile bool shown;
        private Exception failure;
        private TimeSpan totalTime;
        private Stopwatch clock;

        public Game()
        {
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }
        public bool IsMouseVisible { get; set; }

        /// <summary>True while the game's window is shown.</summary>
        public bool IsActive
        {
            // XNA's IsActive also turns false while the window lacks focus; this stub ignores
            // focus and depends only on the window being shown and no exit being requested.
            get { return shown && !exitRequested; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                var manager = Services.GetService(typeof(IGraphicsDeviceManager)) as GraphicsDeviceManager;
                return manager != null ? manager.GraphicsDevice : null;
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        public void Run()
        {
            var manager = Services.GetService(typeof(IGraphicsDeviceManager)) as IGraphicsDeviceManager;
            if (manager != null)
                manager.CreateDevice();
            exitRequested = false;
            Initialize();

            PresentationParameters pp = GraphicsDevice != null ? GraphicsDevice.PresentationParameters : new PresentationParameters();
            using (window = new Form())
            using (var timer = new Timer())
            {
                window.ClientSize = new System.Drawing.Size(pp.BackBufferWidth, pp.BackBufferHeight);
                window.Text = GetType().Name;
                window.KeyPreview = true;
                window.KeyDown += (s, e) => InputFeed.KeyDown(ToXnaKey(e.KeyCode));
                window.KeyUp += (s, e) => InputFeed.KeyUp(ToXnaKey(e.KeyCode));
                window.MouseMove += (s, e) => InputFeed.MouseMove(e.X, e.Y);
                window.MouseDown += (s, e) => InputFeed.MouseButton(e.Button, true);
                window.MouseUp += (s, e) => InputFeed.MouseButton(e.Button, false);
                window.MouseWheel += (s, e) => InputFeed.MouseWheel(e.Delta);
                if (!IsMouseVisible)
                    window.Cursor = new Cursor(new System.Drawing.Bitmap(1, 1).GetHicon());

                timer.Interval = IsFixedTimeStep ? Math.Max(1, (int)TargetElapsedTime.TotalMilliseconds) : 1;
                timer.Tick += (s, e) => Tick();
                window.Shown += (s, e) => { shown = true; clock = Stopwatch.StartNew(); timer.Start(); };
                window.FormClosed += (s, e) => { timer.Stop(); shown = false; };
                totalTime = TimeSpan.Zero;
                Application.Run(window);
            }
            window = null;
            shown = false;

            UnloadContent();
            if (failure != null)
            {
                Exception e = failure;
                failure = null;
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }

        private void Tick()
        {
            if (exitRequested)
            {
                window.Close();
                return;
            }
            try
            {
                // With IsFixedTimeStep, each timer tick adds exactly TargetElapsedTime, so game
                // time follows the tick count rather than the clock; XNA instead runs extra
                // Updates to catch up and sets IsRunningSlowly when it falls behind.
                TimeSpan elapsed = IsFixedTimeStep ? TargetElapsedTime : clock.Elapsed - totalTime;
                totalTime += elapsed;
                var gameTime = new GameTime(totalTime, elapsed);
                Update(gameTime);
                if (!exitRequested)
                    Draw(gameTime);
            }
            catch (Exception e)
            {
                // In XNA an exception from Update or Draw leaves Run directly; here it is stored
                // and the window closes. Run then calls UnloadContent and rethrows it with its
                // stack trace kept.
                failure = e;
                exitRequested = true;
            }
            if (exitRequested)
                window.Close();
        }

        /// <summary>WinForms reports either Shift, Control or Alt key under one code; XNA names the left one.</summary>
        private static Keys ToXnaKey(System.Windows.Forms.Keys key)
        {
            switch (key)
            {
                case System.Windows.Forms.Keys.ShiftKey: return Keys.LeftShift;
                case System.Windows.Forms.Keys.ControlKey: return Keys.LeftControl;
                case System.Windows.Forms.Keys.Menu: return Keys.LeftAlt;
                default: return (Keys)(int)(key & System.Windows.Forms.Keys.KeyCode);
            }
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }
    }

    public class GameTime
    {
        public GameTime()
        {
        }

        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; set; }
        public TimeSpan ElapsedGameTime { get; set; }
    }
}
