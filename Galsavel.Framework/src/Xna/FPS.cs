using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Galsavel.Framework.Xna
{
  /// <summary>
  /// This is a game component that implements IUpdateable.
  /// </summary>
  public class FPS : Microsoft.Xna.Framework.DrawableGameComponent
  {
    public FPS(Game game)
    : this(game, false, false, game.TargetElapsedTime, null)
    {

    }

    private float updateInterval = 1.0f;
    private DateTime prevRealTime = DateTime.Now;

    public FPS(Game game, bool synchWithVerticalRetrace, bool isFixedTimeStep, TimeSpan targetElapsedTime, SpriteFont font)
      : base(game)
    {
      GraphicsDeviceManager graphics = (GraphicsDeviceManager)base.Game.Services.GetService(typeof(IGraphicsDeviceManager)); 
      graphics.SynchronizeWithVerticalRetrace = synchWithVerticalRetrace;
      base.Game.IsFixedTimeStep = isFixedTimeStep;
      base.Game.TargetElapsedTime = targetElapsedTime;
      this.font = font;
    }

    /// <summary>
    /// Allows the game component to perform any initialization it needs to before starting
    /// to run.  This is where it can query for any required services and load content.
    /// </summary>
    public sealed override void Initialize()
    {
      // The graphics device exists from here on, not yet when the game's constructor adds the component.
      this.spriteBatch = new SpriteBatch(Game.GraphicsDevice);
      base.Initialize();
    }

    /// <summary>
    /// Allows the game component to update itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    public sealed override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
    }

    /// <summary>
    /// Allows the game component to draw itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    public sealed override void Draw(GameTime gameTime)
    {
      DateTime curRealTime = DateTime.Now;
      TimeSpan timeSpan = curRealTime - prevRealTime;
      prevRealTime = curRealTime;
      float elapsed = (float)timeSpan.TotalSeconds;

      ++this.framecount;
      this.timeSinceLastUpdate += elapsed;

      if (this.timeSinceLastUpdate > this.updateInterval)
      {
        this.fps = (this.framecount / this.timeSinceLastUpdate);
        this.framecount = 0;
        this.timeSinceLastUpdate -= this.updateInterval;
      }

      if (this.font != null)
      {
        string fpsText = ((int)this.fps).ToString();
        Vector2 measurement = this.font.MeasureString(fpsText);
        this.spriteBatch.Begin();
        this.spriteBatch.DrawString(this.font, fpsText,
            new Vector2(this.Game.GraphicsDevice.PresentationParameters.BackBufferWidth - 10 - measurement.X,
            this.Game.GraphicsDevice.PresentationParameters.BackBufferHeight - measurement.Y), Color.White);
        this.spriteBatch.End();
      }

      base.Draw(gameTime);
    }

    SpriteFont font;
    float fps;
    float timeSinceLastUpdate = 0.0f;
    float framecount = 0;
    SpriteBatch spriteBatch;
  }
}
