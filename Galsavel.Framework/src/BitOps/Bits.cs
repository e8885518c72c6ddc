/*
 * Sets or clears, in place through ref, the bits marked in a mask, leaving every other bit of the
 * byte as it was.
 */
namespace Galsavel.Framework.BitOps
{
    public static class Bits
    {
        public static void Set( ref byte val, byte mask, bool isSet )
        {
            if ( isSet )
            {
                Set( ref val, mask );
            }
            else
            {
                Unset( ref val, mask );
            }
        }

        public static void Set( ref byte val, byte mask )
        {
            val = (byte)( val | mask );
        }

        public static void Unset( ref byte val, byte mask )
        {
            // ~ on a byte yields an int; the cast keeps the low eight bits, so 1010 with mask 0010
            // gives 1000.
            val = (byte)( val & (byte)~mask );
        }
    }
}
