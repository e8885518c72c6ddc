/*
 * Checks whether one rectangle's size fits inside another by moving a copy of it to the other's
 * top-left corner and testing containment; an equal size fits.
 */
namespace Galsavel.Framework.Collections
{
    using System.Linq;
    using System;

    public static class RectangleExtensionMethods
    {
        public static bool TryFit( this System.Drawing.Rectangle a, System.Drawing.Rectangle b )
        {
            a.X = b.X;
            a.Y = b.Y;
            return ( b.Contains( a ) );
        }

        public static bool TryFit( this System.Drawing.Rectangle a, System.Drawing.Rectangle b, out System.Drawing.Rectangle c )
        {
            a.X = b.X;
            a.Y = b.Y;
            // c gets the moved rectangle even when it does not fit.
            c = a;
            return ( b.Contains( a ) );
        }
    }
}
