using System;

namespace Galsavel.Framework.Random
{
    /// <summary>
    /// MT19937 Mersenne Twister: the same seed gives the same sequence on every machine.
    /// </summary>
    public class MersenneTwister : System.Random
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MatrixA = 0x9908b0df;
        private const uint UpperMask = 0x80000000;
        private const uint LowerMask = 0x7fffffff;

        private readonly uint[] mt = new uint[N];
        private int mti;

        public MersenneTwister()
            : this( Environment.TickCount )
        {
        }

        public MersenneTwister( int seed )
        {
            mt[0] = (uint)seed;
            for ( mti = 1; mti < N; mti++ )
                mt[mti] = 1812433253u * ( mt[mti - 1] ^ ( mt[mti - 1] >> 30 ) ) + (uint)mti;
        }

        /// <summary>
        /// The next 32 random bits.
        /// </summary>
        private uint NextUInt()
        {
            uint y;
            if ( mti >= N )
            {
                int kk;
                for ( kk = 0; kk < N - M; kk++ )
                {
                    y = ( mt[kk] & UpperMask ) | ( mt[kk + 1] & LowerMask );
                    mt[kk] = mt[kk + M] ^ ( y >> 1 ) ^ ( ( y & 1 ) * MatrixA );
                }
                for ( ; kk < N - 1; kk++ )
                {
                    y = ( mt[kk] & UpperMask ) | ( mt[kk + 1] & LowerMask );
                    mt[kk] = mt[kk + ( M - N )] ^ ( y >> 1 ) ^ ( ( y & 1 ) * MatrixA );
                }
                y = ( mt[N - 1] & UpperMask ) | ( mt[0] & LowerMask );
                mt[N - 1] = mt[M - 1] ^ ( y >> 1 ) ^ ( ( y & 1 ) * MatrixA );
                mti = 0;
            }

            y = mt[mti++];
            y ^= y >> 11;
            y ^= ( y << 7 ) & 0x9d2c5680;
            y ^= ( y << 15 ) & 0xefc60000;
            y ^= y >> 18;
            return y;
        }

        /// <summary>
        /// A non-negative integer less than int.MaxValue.
        /// </summary>
        public override int Next()
        {
            int value;
            do
            {
                value = (int)( NextUInt() >> 1 );
            } while ( value == int.MaxValue );
            return value;
        }

        /// <summary>
        /// A non-negative integer less than maxValue (0 when maxValue is 0).
        /// </summary>
        public override int Next( int maxValue )
        {
            if ( maxValue < 0 )
                throw new ArgumentOutOfRangeException( "maxValue" );
            return (int)( Sample() * maxValue );
        }

        /// <summary>
        /// An integer from minValue up to, but not including, maxValue (minValue when they are equal).
        /// </summary>
        public override int Next( int minValue, int maxValue )
        {
            if ( minValue > maxValue )
                throw new ArgumentOutOfRangeException( "minValue" );
            return (int)( minValue + (long)( Sample() * ( (long)maxValue - minValue ) ) );
        }

        public override double NextDouble()
        {
            return Sample();
        }

        /// <summary>
        /// A double in [0, 1) with 53 random bits.
        /// </summary>
        protected override double Sample()
        {
            uint a = NextUInt() >> 5;
            uint b = NextUInt() >> 6;
            return ( a * 67108864.0 + b ) * ( 1.0 / 9007199254740992.0 );
        }
    }
}
