/*
 * An integer 2-D point that converts implicitly to and from both System.Drawing and XNA points, so
 * one value can be handed to either library. Float points become a Pnt by ceiling, rounding or
 * truncation, each with an overflow check, and a Size can be added to or subtracted from a point.
 * X and Y are mutable, and equality compares both coordinates.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using System.Drawing;

namespace Galsavel.Framework.Integration
{
    [
    Serializable, 
    TypeConverter( typeof( PointConverter ) ), 
    System.Runtime.InteropServices.ComVisible( true )
    ]
    public struct Pnt : IEquatable<Pnt>
    {

        private int x;
        private int y;
        

        /// <summary>
        /// Neither Empty nor Zero is ever assigned, so both stay (0,0).
        /// </summary>
        public static readonly Pnt Empty;
        public static Pnt Zero;

        public static Pnt Ceiling( PointF value )
        {
          // checked makes a coordinate outside int range throw OverflowException instead of
          // wrapping; the ceiling of -2.7 is -2.
          int x = checked((int) Math.Ceiling( value.X ));
          int y = checked((int) Math.Ceiling( value.Y ));
          return new Pnt( x, y );
        }

        public static Pnt Round( PointF value )
        {
          // Math.Round rounds halves to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
          int x = checked((int) Math.Round(value.X));
          int y = checked((int) Math.Round(value.Y));
          return new Pnt(x, y);
        }

        public static Pnt Truncate( PointF value )
        {
          // The cast drops the fraction toward zero, so 2.7 gives 2 and -2.7 gives -2.
          int x = checked((int) value.X);
          int y = checked((int) value.Y);
          return new Pnt(x, y);
        }

        public static Pnt operator +(Pnt pt, Size sz )
        {
          return new Pnt(pt.X + sz.Width, pt.Y + sz.Height);
        }

        public static bool operator ==(Pnt pt_a, Pnt pt_b )
        {
          if (pt_a.X == pt_b.X)
            return (pt_a.Y == pt_b.Y);
          else
            return false;
        }

        public static bool operator !=(Pnt pt_a, Pnt pt_b )
        {
          if (pt_a.X == pt_b.X)
            return (pt_a.Y != pt_b.Y);
          else
            return true;
        }

        public static Pnt operator -(Pnt pt, Size sz )
        {
          return new Pnt(pt.X - sz.Width, pt.Y - sz.Height);
        }

        public static explicit operator Size( Pnt pt )
        {
          return new Size(pt.X, pt.Y);
        }

        public static implicit operator PointF( Pnt pt )
        {
          return new PointF(pt.X, pt.Y);
        }

        public Pnt( int dw )
        {
          // x in the low word, y in the high word, each signed
          this.x = (short)(dw & ushort.MaxValue);
          // Example: 0x0003FFFE gives x = -2, from the low word cast to short, and y = 3, because
          // the arithmetic shift keeps the sign of the high word.
          this.y = dw >> 16;
        }

        public Pnt( Size sz )
        {
          this.x = sz.Width;
          this.y = sz.Height;
        }

        public Pnt( int x, int y )
        {
          this.x = x;
          this.y = y;
        }

        /// <summary>
        /// Hidden from property grids; true only when both coordinates are 0.
        /// </summary>
        [Browsable( false )]
        public bool IsEmpty
        {
          get
          {
            if (this.x == 0)
              return this.y == 0;
            else
              return false;
          }
        }

        public int X
        {
          get
          {
            return this.x;
          }
          set
          {
            this.x = value;
          }
        }

        public int Y
        {
          get
          {
            return this.y;
          }
          set
          {
            this.y = value;
          }
        }

        /// <summary>
        /// (1,2) and (2,1) both hash to 3, and every (n,n) hashes to 0; Equals still tells them
        /// apart.
        /// </summary>
        public override int GetHashCode()
        {
          return this.x ^ this.y;
        }

        /// <summary>
        /// Changes this value in place; called on a copy, such as one read from a property, it
        /// leaves the original untouched.
        /// </summary>
        public void Offset( int dx, int dy )
        {
          this.x += dx;
          this.y += dy;
        }

        public override string ToString()
        {
          // Doubled braces print as literal braces, so (3,-4) prints as {X=3,Y=-4}, with the
          // numbers in invariant culture.
          return string.Format( System.Globalization.CultureInfo.CurrentCulture, "{{X={0},Y={1}}}", new object[2]
          {
            this.x.ToString( System.Globalization.CultureInfo.InvariantCulture ), 
            this.y.ToString( System.Globalization.CultureInfo.InvariantCulture )
          } );
        }

        public static Pnt Add( Pnt pt, Size sz )
        {
          return new Pnt(pt.X + sz.Width, pt.Y + sz.Height);
        }

        public void Offset( Pnt p )
        {
          this.Offset(p.X, p.Y);
        }

        public static Pnt Subtract( Pnt pt, Size sz )
        {
          return new Pnt(pt.X - sz.Width, pt.Y - sz.Height);
        }

        // Conversion to XNA/DX Point
        public static implicit operator System.Drawing.Point( Pnt v )
        {
          return new System.Drawing.Point( v.X, v.Y );
        }

        public static implicit operator Microsoft.Xna.Framework.Point( Pnt v )
        {
          return new Microsoft.Xna.Framework.Point( v.X, v.Y );
        }

        public static implicit operator Pnt( System.Drawing.Point v )
        {
          return new Pnt( v.X, v.Y );
        }

        public static implicit operator Pnt( Microsoft.Xna.Framework.Point v )
        {
          return new Pnt( v.X, v.Y );
        }

        // More methods & interface conformation
        public override bool Equals( object obj )
        {
            if ( obj == null )
                return false;

            // as Pnt? yields null for any boxed value that is not a Pnt.
            Pnt? point = obj as Pnt?;

            if ( (object)point == null )
                return false;

            return ( X == point.Value.X ) && ( Y == point.Value.Y );
        }

        public bool Equals( Pnt p )
        {
            if ( (object)p == null )
                return false;

            return ( X == p.X ) && ( Y == p.Y );
        }
    }
}
