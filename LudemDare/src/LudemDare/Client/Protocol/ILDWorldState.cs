/*
 * Declares the client's view of the game world: commands to move, attack and chat, lookups of
 * chunks and entities by coordinates, path and line-of-sight queries, and read-only state of the
 * local character such as hit points and timings since the last attack and state change.
 */
using System;
using System.Collections.Generic;
using Algorithms;
using System.Linq;
using System.Drawing;

namespace LudemDare.Client.Protocol
{
    public interface ILDWorldState
    {
        void MoveTo(int x, int y);

		void Attack(int x, int y);

        Chunk GetChunk(int x, int y);
        IEnumerable<Entity> GetEntities(int x, int y);

        /// <summary>
        /// Receives the path currently being walked together with the target coordinates, and
        /// returns a WalkPath.
        /// </summary>
        WalkPath CalculatePath(WalkPath currentPath, int x, int y);
        float CalculateLineOfSight(Point from, Point to);

        int WorldSeed { get; }

        // this has nothing to say how it works. use at own peril.
        object ClientData { get; set; }

        double TimeSinceLastAttack { get; }

        void SendChatMessage(String message);

        LudumDare.WorldState.Interface.Direction AttackDirection { get; }

        LudumDare.WorldState.Interface.EntityState EntityState { get; }

        LudumDare.WorldState.Interface.AttackType AttackType { get; }



        double TimeSinceLastStateChange { get; }
        int HitPoints { get;  }

        int MaxHitPoints { get;  }
    }
}
