// Stands in for XNA 4.0's GameServiceContainer, GameComponent, DrawableGameComponent,
// IGraphicsDeviceManager and GraphicsDeviceManager (which registers itself as the
// IGraphicsDeviceManager service and creates the GraphicsDevice when the game runs).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            services.Add(type, provider);
        }

        public object GetService(Type type)
        {
            object service;
            return services.TryGetValue(type, out service) ? service : null;
        }
    }

    public class GameComponent
    {
        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    public interface IGraphicsDeviceManager
    {
        void CreateDevice();
    }

    public class GraphicsDeviceManager : IGraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 480;
            PreferredDepthStencilFormat = DepthFormat.Depth24;
            SynchronizeWithVerticalRetrace = true;
            // XNA also registers the manager as an IGraphicsDeviceService; this stub registers
            // only IGraphicsDeviceManager, so asking the container for IGraphicsDeviceService
            // gives null.
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public void CreateDevice()
        {
            GraphicsDevice = new GraphicsDevice(new PresentationParameters());
            ApplyChanges();
        }

        /// <summary>Gives the device the preferred back-buffer size and depth format.</summary>
        public void ApplyChanges()
        {
            if (GraphicsDevice == null)
            {
                CreateDevice();
                return;
            }
            // Where XNA resets the device with the new settings and raises its reset events, this
            // stub only copies the preferred values into the device's presentation parameters.
            GraphicsDevice.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            GraphicsDevice.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            GraphicsDevice.PresentationParameters.DepthStencilFormat = PreferredDepthStencilFormat;
        }
    }
}
