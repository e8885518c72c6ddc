/*
 * An immutable integer rectangle with a left and top corner plus a width and height, which
 * System.Drawing and XNA rectangles convert to implicitly, so one method can accept either kind.
 */
using System;

namespace Galsavel.Framework.Integration
{
    /// <summary>
    /// Marked serializable so that objects holding a Rect can be serialized with it.
    /// </summary>
    [Serializable]
    public struct Rect
    {

        private int x;
        private int y;
        private int width;
        private int height;

        /// <summary>
        /// Values are stored as given, with no check, so a negative width or height is kept.
        /// </summary>
        public Rect( int left, int top, int width, int height )
        {
          this.x = left;
          this.y = top;
          this.width = width;
          this.height = height;
        }

        public int X
        {
          get
          {
            return this.x;
          }
        }

        public int Y
        {
          get
          {
            return this.y;
          }
        }

        public int Width
        {
          get
          {
            return this.width;
          }
        }

        public int Height
        {
          get
          {
            return this.height;
          }
        }

        // Conversions from the System.Drawing and XNA rectangles
        public static implicit operator Rect( System.Drawing.Rectangle v )
        {
          // Copies all four values, so no precision is lost in either conversion.
          return new Rect( v.X, v.Y, v.Width, v.Height );
        }

        public static implicit operator Rect( Microsoft.Xna.Framework.Rectangle v )
        {
          return new Rect( v.X, v.Y, v.Width, v.Height );
        }
    }
}
