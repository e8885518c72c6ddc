/*
 * Enemy entity that always reports itself as an enemy, has a fixed speed of 3, and gives as its
 * Type the byte passed to the constructor plus one.
 */
using System;
using Algorithms;
using Quavono;
using LudumDare.Random;
using LudumDare.WorldState.Interface;

namespace LudemDare.Client.Protocol
{
    public class Enemy : Entity, IEnemy
    {
        private byte FType;

        public Enemy(ILDWorldState worldstate, byte type) : base(worldstate)
        {
            FType = type;
        }

        protected override float Speed
        {
            get { return 3; }
        }

        public override int Type
        {
            get { return 1 + FType; }
        }

        public override bool IsEnemy
        {
            get { return true; }
        }
    }
}
