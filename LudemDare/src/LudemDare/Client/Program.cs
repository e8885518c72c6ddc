/*
 * The client's start: `LudemDare.exe [host] [port]` (defaults: localhost and the port of the
 * server stand-in) runs the game with one mode, which logs in to the server and walks or attacks
 * where the mouse clicks. Nothing is drawn.
 */
using System;
using Galsavel.Framework.Xna;
using Galsavel.Framework.Xna.Input;
using LudemDare.Client.Protocol;

namespace LudemDare.Client
{
    public static class Program
    {
        public const string DefaultHost = "localhost";
        public const int DefaultPort = 7777;

        [STAThread]
        public static void Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : DefaultHost;
            int port = args.Length > 1 ? int.Parse(args[1]) : DefaultPort;

            new ClientGame(host, port).Run();
        }
    }

    public class ClientGame : GameManager
    {
        private string FHost;
        private int FPort;

        public ClientGame(string host, int port)
            : base(800, 600, true, true)
        {
            FHost = host;
            FPort = port;
        }

        protected override void ActivateDefaultMode()
        {
            SwitchMode(new PlayMode(this, FHost, FPort));
        }
    }

    public class PlayMode : GameMode
    {
        public const int TileSize = 32;

        private ClientWorldState FWorldState;

        public PlayMode(GameManager manager, string host, int port)
            : base(manager)
        {
            FWorldState = new ClientWorldState(host, port);
            FWorldState.Login(Guid.NewGuid());
            FWorldState.SetScreenSize(GraphicsDevice.Viewport.Width / TileSize, GraphicsDevice.Viewport.Height / TileSize);
        }

        public override void BindKeys()
        {
            base.BindKeys();
            inputHandler.Bind(MouseButton.LEFT, 0, MouseEvent.CLICK_UP, (time, input, info) => FWorldState.CurrentView.MoveTo(TileX((MouseInfo)info), TileY((MouseInfo)info)));
            inputHandler.Bind(MouseButton.RIGHT, 0, MouseEvent.CLICK_UP, (time, input, info) => FWorldState.CurrentView.Attack(TileX((MouseInfo)info), TileY((MouseInfo)info)));
        }

        // The tile under the cursor, relative to the player's tile in the middle of the screen.
        private int TileX(MouseInfo info)
        {
            return (int)Math.Floor((info.X - GraphicsDevice.Viewport.Width / 2.0) / TileSize + 0.5);
        }

        private int TileY(MouseInfo info)
        {
            return (int)Math.Floor((info.Y - GraphicsDevice.Viewport.Height / 2.0) / TileSize + 0.5);
        }
    }
}
