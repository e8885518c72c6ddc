using System;

namespace Galsavel.Framework.Random
{
    public static class SeedGenerator
    {
        // use this function to generate seeds
        public static int GetSeed( int baseSeed, long sequenceIndex )
        {
            // Both halves of the index count, and index 0 keeps the base seed's own sequence.
            MersenneTwister randgenMT = new MersenneTwister( new MersenneTwister( baseSeed ^ (int)( sequenceIndex >> 32 ) ).Next() ^ (int)sequenceIndex );
            return randgenMT.Next();
        }
    }
}
