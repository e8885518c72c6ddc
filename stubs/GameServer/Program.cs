/*
 * Stand-in for the game's server: `mono GameServer.exe [port]` listens on 127.0.0.1 (default port
 * 7777) with a random world seed and logs each message it handles until it is stopped.
 */
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public const int DefaultPort = 7777;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            Server server = new Server(port, new System.Random().Next(), Console.WriteLine);
            server.Start();
            Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port + ", seed " + server.World.WorldSeed);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
