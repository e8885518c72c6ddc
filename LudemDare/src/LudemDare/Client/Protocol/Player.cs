/*
 * Represents a player as an Entity with no added behaviour, also exposed through IPlayer.
 */
using LudumDare.WorldState.Interface;
using LudumDare.Server.WorldState;

namespace LudemDare.Client.Protocol
{
    public class Player : Entity, IPlayer
    {
        public Player(ILDWorldState worldstate)
            : base(worldstate)
        {
        }
    }
}
