/*
 * Numbers each kind of protocol message exchanged between client and server, with explicit values
 * running from 1 to 14 without gaps.
 */
using System.Net.Sockets;

namespace LudemDare.Client.Protocol
{
    public enum MessageType
    {
        /// <summary>
        /// Numbering starts at 1, so a default MessageType value of 0 matches no named member.
        /// </summary>
        Login           = 1,
        InitialState    = 2,
        Chunk           = 3,
        Player          = 4,
        MoveTo          = 5,
        RemovePlayer    = 6,
        ServerTime      = 7,
        Ping            = 8,
        ChatMessage     = 9,
        Self            = 10,
        RemoveEnemy     = 11,
        Enemy           = 12,
        Attack          = 13,
        Revive          = 14
    }
}
