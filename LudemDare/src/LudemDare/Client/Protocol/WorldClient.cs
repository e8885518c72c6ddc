/*
 * Builds the client's outgoing protocol messages on top of LDClient. Each method writes
 * CLIENT_VERSION, then a MessageType byte, then that message's fields. It hands the resulting
 * array to Send, which queues it behind earlier messages.
 */
using System;
using System.Linq;
using Quavono.Framework;
using LudumDare.WorldState.Interface;
using LudumDare.Server.WorldState;

namespace LudemDare.Client.Protocol
{
    public class WorldClient : LDClient
    {
        private const short CLIENT_VERSION = 1;
        protected string FChatMessage;
        protected long FChatMessageTime;

        /// <summary>
        /// A move request also carries a Ping type and a ping start value after the coordinates, in
        /// the same array, so one Send covers both.
        /// </summary>
        protected void SendMoveTo(int x, int y)
        {
            ByteBuilder bb = new ByteBuilder();
            bb.Append(CLIENT_VERSION);
            bb.Append((byte)MessageType.MoveTo);
            bb.Append(x);
            bb.Append(y);
            bb.Append((byte)MessageType.Ping);
            bb.Append(WorldTime.GetPingStart());

            Send(bb.ToArray(true));
        }

        protected void SendAttack(int id)
        {
            ByteBuilder bb = new ByteBuilder();
            bb.Append(CLIENT_VERSION);
            bb.Append((byte)MessageType.Attack);
            bb.Append(id);

            Send(bb.ToArray(true));
        }

        public void Login(Guid id)
        {
            ByteBuilder bb = new ByteBuilder();
            bb.Append(CLIENT_VERSION);
            bb.Append((byte)MessageType.Login);
            bb.Append(id);
            Send(bb.ToArray(true));
        }

        public void Ping()
        {
            ByteBuilder bb = new ByteBuilder();
            bb.Append(CLIENT_VERSION);
            bb.Append((byte)MessageType.Ping);
            bb.Append(WorldTime.GetPingStart());

            Send(bb.ToArray(true));
        }

        public void SendChatMessage(string message)
        {
            ByteBuilder bb = new ByteBuilder();
            bb.Append(CLIENT_VERSION);
            bb.Append((byte)MessageType.ChatMessage);
            bb.Append(message);
            Send(bb.ToArray(true));

            // The sent text and the local send time are kept in protected fields. They are
            // recorded right after Send queues the message.
            FChatMessage = message;
            FChatMessageTime = WorldTime.GetTimeNS();
        }

        public WorldClient(string host, int port) : base(host, port)
        {
        }

        /// <summary>
        /// Revive carries no fields beyond the version and the type.
        /// </summary>
        public void Revive()
        {
            Console.WriteLine("Revive");
            ByteBuilder bb = new ByteBuilder();
            bb.Append(CLIENT_VERSION);
            bb.Append((byte)MessageType.Revive);
            Send(bb.ToArray(true));
        }
    }
}
