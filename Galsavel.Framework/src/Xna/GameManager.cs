/*
 * Runs the game loop around one active game mode at a time; the mode updates and draws on each
 * frame. SwitchMode only queues a replacement, and the next Update applies it by unloading the old
 * mode and loading the new one. ActivateDefaultMode runs at the end of LoadContent and is empty
 * here; an override that calls SwitchMode queues the first mode, which the first Update then
 * loads. After the mode draws, any render target it left bound is copied to the back buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Galsavel.Framework.Xna
{
    public class GameManager : Game
    {
        private GraphicsDeviceManager graphics;

        private GameMode currentMode;
        /// <summary>
        /// Cleared by the first Update that finds the game inactive, and that one Update returns
        /// early.
        /// </summary>
        private bool firstRun = true;
        private bool switchingModes;
        /// <summary>
        /// Mode queued by SwitchMode; ActivateMode installs it at the start of the next Update.
        /// </summary>
        private GameMode nextMode;

        private RenderTarget2D defaultTarget;
        private RenderTarget2D screenshotTarget;
		private SpriteBatch spriteBatch;

        /// <summary>
        /// Activity seen at the previous Update; it decides whether base.Update runs before or
        /// after the mode's update.
        /// </summary>
        private bool wasActive;

        // graphics manager settings -- these need to be defined beforehand
        private bool vSync;
        private bool mouseVisible;

        /// <summary>
        /// Initializes a new XNA game.
        /// </summary>
        /// <param name="screenWidth">Screen width in pixels.</param>
        /// <param name="screenHeight">Screen height in pixels.</param>
        /// <param name="vSync">If true, the game will synchronize with monitor refresh rate.</param>
        public GameManager(int screenWidth, int screenHeight, bool vSync = true, bool mouseVisible = false)
        {
            // content root directory persists.
            Content.RootDirectory = "Content";

            // graphics - needs to go before screen width/height
            this.vSync = vSync;
            this.mouseVisible = mouseVisible;

            // graphics
            graphics = new GraphicsDeviceManager(this);
            // Requests a back buffer with a 24-bit depth buffer and an 8-bit stencil.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            
            // resolution
            graphics.PreferredBackBufferWidth = screenWidth;
            graphics.PreferredBackBufferHeight = screenHeight;
        }

        protected override void LoadContent()
        {
			spriteBatch = new SpriteBatch(GraphicsDevice);
            // Sized to the viewport at load time; PreserveContents keeps its pixels when another
            // target is bound.
            screenshotTarget = new RenderTarget2D(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);

            GraphicsDeviceExtensions.SetDefaultTarget(GraphicsDevice, defaultTarget);

			ActivateDefaultMode();
		}

        protected override void UnloadContent()
        {
            // Only the current mode is unloaded; a mode queued but not yet switched to was never
            // loaded.
            currentMode.UnloadContent();
        }

        // http://cfLib.codeplex.com/
        protected override void Initialize()
        {
            // mouse visible
            IsMouseVisible = mouseVisible;
 
            // framerate
            if (!vSync)
            {
                graphics.SynchronizeWithVerticalRetrace = false;  // disables vsync
                IsFixedTimeStep = false;                          // enables unlimited fps
                // Pushes the vsync and frame-rate changes to the device; when vSync is true the
                // defaults stay as they are.
                graphics.ApplyChanges();
            }

            base.Initialize();
        }

        public void SwitchMode(GameMode mode)
        {
            // Only records the request, so a switch asked for during a mode's Update or Draw does
            // not swap modes mid-frame; two calls before the next Update keep only the last mode.
            switchingModes = true;
            nextMode = mode;
        }

        protected virtual void ActivateDefaultMode()
        {
        }

        private void ActivateMode(TimeSpan currentTime)
        {
            if (currentMode != null)
            {
                // The outgoing mode unloads before the incoming one loads, and the incoming mode
                // receives the total game time at the moment of the switch.
                currentMode.UnloadContent();
            }

            currentMode = nextMode;
            currentMode.LoadContent(currentTime);

            switchingModes = false;
        }

        protected override void Update(GameTime gameTime)
        {
            bool baseUpdated = false;

            if (switchingModes)
            {
                ActivateMode(gameTime.TotalGameTime);
            }

            // A queued mode switch above still takes place on this early return; only the mode's
            // Update is skipped.
            if (!IsActive && firstRun)
            {
                firstRun = false;
                return;
            }

            // After an active frame, base.Update runs first and the mode updates after it; after
            // an inactive frame, the mode updates first and base.Update follows. Either way
            // base.Update runs once per Update.
            if (wasActive)
            {
                base.Update(gameTime); //try here too
                wasActive = IsActive;
                baseUpdated = true;
            }

            currentMode.Update(gameTime.TotalGameTime);

            if (!wasActive && !baseUpdated)
            {
                base.Update(gameTime); // workaround to update mouse outside game window
                wasActive = IsActive;
            }
        }

        public void Quit()
        {
            Exit();
        }

        protected override void Draw(GameTime gameTime)
        {
            // Rebinds the default target before the mode draws, so every frame starts from the
            // same target.
            GraphicsDeviceExtensions.RestoreDefaultTarget(GraphicsDevice);

            currentMode.Draw(gameTime.TotalGameTime);

            // http://gamedev.stackexchange.com/questions/5891/how-to-take-a-screenshot-using-xna#5894

            RenderTargetBinding[] targets = GraphicsDevice.GetRenderTargets();

            // A non-empty result means the mode left a render target bound. Its first target is
            // unbound and stretched over the whole viewport with a white tint, which leaves the
            // colours unchanged.
            if (targets.Length > 0)
            {
                GraphicsDevice.SetRenderTarget(null);

                spriteBatch.Begin();
                spriteBatch.Draw((Texture2D)targets[0].RenderTarget, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Color.White);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        public RenderTarget2D DefaultTarget { get { return defaultTarget; } }
        public RenderTarget2D ScreenshotTarget { get { return screenshotTarget; } }
    }
}
