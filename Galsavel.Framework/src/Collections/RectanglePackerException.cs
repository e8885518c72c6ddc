/*
 * Exception reporting that a source rectangle cannot fit into a destination rectangle, with both
 * rectangles' widths and heights written into its message.
 */
using System;
using Rect = System.Drawing.Rectangle;

namespace Galsavel.Framework.Collections
{
    public class RectanglePackerException : CustomException
    {
        public RectanglePackerException( Rect source, Rect dest )
            : base( String.Format( "Rectangle with dimensions ({0}, {1}) cannot fit into destination rectangle with dimensions ({2}, {3}).",
                source.Width, source.Height, dest.Width, dest.Height ) ){}
    }
}
