using System;

namespace Galsavel.Framework.Random
{
    public static class SeedGenerator
    {
        // use this function to generate seeds
        public static int GetSeed( int baseSeed, long sequenceIndex )
        {
            MersenneTwister randgenMT = new MersenneTwister( baseSeed * (int)sequenceIndex );
            int irand = randgenMT.Next();
            return irand >> (int)sequenceIndex;
        }
    }
}
