/*
 * A two-component vector with double-precision X and Y, and XNA-style math for it: arithmetic
 * operators, interpolation, distance, clamping and normalization. Most operations come in two
 * forms that compute the same thing: a by-value form that returns a new vector, and a ref/out form
 * that avoids copying the struct arguments. Four static vectors are built once in the static
 * constructor and exposed through read-only properties. Explicit and implicit conversions connect
 * it to the XNA single-precision vector and to Vector2I. It serializes to and from a "Vector2D"
 * XML element, which XmlExtensions.Parse recognizes and rebuilds through FromXml.
 */
using System;
using Galsavel.Framework.Xml;
using System.Globalization;

namespace Galsavel.Framework.Xna
{
    public struct Vector2D : IEquatable<Vector2D>, IXmlSerializable<Vector2D>
    {
        /// <summary>
        /// Backing values for One, UnitX, UnitY and Zero. The static constructor assigns them, and
        /// nothing else in this type does. Because the type is a struct, each property getter hands
        /// out a copy, so a caller that changes the returned value leaves these fields unchanged.
        /// </summary>
        static Vector2D _unitX;
        static Vector2D _unitY;
        static Vector2D _one;
        static Vector2D _zero;
        /// <summary>
        /// The ": this()" call zero-initializes the auto-property backing fields first, which C#
        /// requires before a struct constructor can assign through this.
        /// </summary>
        public Vector2D( double value ) : this()
        {
            // Sets both components to the same value, so 2 gives (2, 2). The static constructor
            // uses this overload to build One and Zero.
            this.X = this.Y = value;
        }
        public Vector2D( Vector2D source ) : this()
        {
            this.X = source.X;
            this.Y = source.Y;
        }
        public Vector2D( double x, double y ) : this()
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// X and Y have public setters, so the struct is mutable. The instance Normalize and
        /// FromXml rely on this to change the vector in place.
        /// </summary>
        public double X
        {
            get;
            set;
        }

        public double Y
        {
            get;
            set;
        }

        /// <summary>
        /// Formats with the current culture, so (1.5, 2) prints as "{X:1.5 Y:2}" in a culture that
        /// uses a decimal point and as "{X:1,5 Y:2}" in one that uses a comma. The doubled braces
        /// in the format string produce literal braces.
        /// </summary>
        public override string ToString()
        {
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            return string.Format(currentCulture, "{{X:{0} Y:{1}}}", new object[] { this.X.ToString(currentCulture), this.Y.ToString(currentCulture) });
        }

        /// <summary>
        /// In the ref/out overloads, the inputs are passed by reference to avoid copying the
        /// struct, and the result is written to the out parameter. Their arithmetic matches the
        /// by-value overload of the same name.
        /// </summary>
        public static void Subtract( ref Vector2D v1, ref Vector2D v2, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X - v2.X;
            result.Y = v1.Y - v2.Y;
        }

        public static Vector2D Subtract( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X - v2.X,
                    Y = v1.Y - v2.Y
                };
        }

        /// <summary>
        /// Clamps amount to [0, 1] and then applies the Hermite curve 3t² − 2t³, which eases in and
        /// out. For example, amount 0.25 gives 0.0625 × 2.5 = 0.15625, amount 0.5 stays 0.5, and
        /// amount 2 is clamped to 1 and returns v2.
        /// </summary>
        public static void SmoothStep( ref Vector2D v1, ref Vector2D v2, double amount, out Vector2D result )
        {
            result = new Vector2D();
            amount = amount > 1f ? 1f : (amount < 0f ? 0f : amount);
            amount = amount * amount * (3f - 2f * amount);
            result.X = v1.X + (v2.X - v1.X) * amount;
            result.Y = v1.Y + (v2.Y - v1.Y) * amount;
        }

        public static Vector2D SmoothStep( Vector2D v1, Vector2D v2, double amount )
        {
            Vector2D result = new Vector2D();
            amount = amount > 1f ? 1f : (amount < 0f ? 0f : amount);
            amount = amount * amount * (3f - 2f * amount);
            result.X = v1.X + (v2.X - v1.X) * amount;
            result.Y = v1.Y + (v2.Y - v1.Y) * amount;
            return result;
        }

        /// <summary>
        /// Unary minus negates each component, so (1, −2) becomes (−1, 2).
        /// </summary>
        public static Vector2D operator -( Vector2D value )
        {
            return new Vector2D()
                {
                    X = -value.X,
                    Y = -value.Y
                };
        }

        public static Vector2D operator -( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X - v2.X,
                    Y = v1.Y - v2.Y
                };
        }

        public static Vector2D operator *( double scaleFactor, Vector2D value )
        {
            return new Vector2D()
                {
                    X = value.X * scaleFactor,
                    Y = value.Y * scaleFactor
                };
        }

        public static Vector2D operator *( Vector2D value, double scaleFactor )
        {
            return new Vector2D()
                {
                    X = value.X * scaleFactor,
                    Y = value.Y * scaleFactor
                };
        }

        /// <summary>
        /// Multiplies component by component, not as a dot product: (2, 3) * (4, 5) = (8, 15). Use
        /// Dot for the scalar product.
        /// </summary>
        public static Vector2D operator *( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X * v2.X,
                    Y = v1.Y * v2.Y
                };
        }

        /// <summary>
        /// Compares the doubles exactly, with no tolerance. Since NaN is never equal to anything, a
        /// vector containing NaN is unequal to itself under == and != alike.
        /// </summary>
        public static bool operator !=( Vector2D v1, Vector2D v2 )
        {
            if ( ( v1.X == v2.X ) && ( v1.Y == v2.Y ) )
            {
                return false;
            }
            return true;
        }

        public static bool operator ==( Vector2D v1, Vector2D v2 )
        {
            return ( ( v1.X == v2.X ) && ( v1.Y == v2.Y ) );
        }

        /// <summary>
        /// Multiplies by the reciprocal of the divider instead of dividing each component. A
        /// divider of 0 makes the reciprocal infinity, so nonzero components become ±infinity and
        /// zero components become NaN.
        /// </summary>
        public static Vector2D operator /( Vector2D value, double divider )
        {
            Vector2D vector = new Vector2D();
            double reciprocal = 1f / divider;
            vector.X = value.X * reciprocal;
            vector.Y = value.Y * reciprocal;
            return vector;
        }

        /// <summary>
        /// Divides component by component. A zero component in v2 yields ±infinity, or NaN when the
        /// matching component in v1 is also zero.
        /// </summary>
        public static Vector2D operator /( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X / v2.X,
                    Y = v1.Y / v2.Y
                };
        }

        public static Vector2D operator +( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X + v2.X,
                    Y = v1.Y + v2.Y
                };
        }

        /// <summary>
        /// Scales the vector by 1 / length, so (3, 4), whose length is 5, becomes (0.6, 0.8). A
        /// zero vector gives an infinite inverse length, and 0 × infinity makes both components
        /// NaN.
        /// </summary>
        public static void Normalize( ref Vector2D value, out Vector2D result )
        {
            double lengthSquared = ( value.X * value.X ) + ( value.Y * value.Y );
            double inverseLength = 1f / ( Math.Sqrt( lengthSquared ) );
            result = new Vector2D();
            result.X = value.X * inverseLength;
            result.Y = value.Y * inverseLength;
        }

        public static Vector2D Normalize( Vector2D value )
        {
            Vector2D vector = new Vector2D();
            double lengthSquared = ( value.X * value.X ) + ( value.Y * value.Y );
            double inverseLength = 1f / ( Math.Sqrt( lengthSquared ) );
            vector.X = value.X * inverseLength;
            vector.Y = value.Y * inverseLength;
            return vector;
        }

        /// <summary>
        /// Changes this instance in place. Called on a temporary copy, such as the value returned
        /// by a property, it changes only that copy.
        /// </summary>
        public void Normalize()
        {
            double lengthSquared = ( X * X ) + ( Y * Y );
            double inverseLength = 1f / ( Math.Sqrt( lengthSquared ) );
            X *= inverseLength;
            Y *= inverseLength;
        }

        public static void Negate( ref Vector2D value, out Vector2D result )
        {
            result = new Vector2D();
            result.X = -value.X;
            result.Y = -value.Y;
        }

        public static Vector2D Negate( Vector2D value )
        {
            return new Vector2D()
                {
                    X = -value.X,
                    Y = -value.Y
                };
        }

        public static void Multiply( ref Vector2D v1, ref Vector2D v2, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X * v2.X;
            result.Y = v1.Y * v2.Y;
        }

        public static void Multiply( ref Vector2D v1, double scaleFactor, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X * scaleFactor;
            result.Y = v1.Y * scaleFactor;
        }

        public static Vector2D Multiply( Vector2D v1, double scaleFactor )
        {
            return new Vector2D()
                {
                    X = v1.X * scaleFactor,
                    Y = v1.Y * scaleFactor
                };
        }

        public static Vector2D Multiply( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X * v2.X,
                    Y = v1.Y * v2.Y
                };
        }

        /// <summary>
        /// Picks the smaller value per component, so the result can mix components from both
        /// inputs: Min((1, 5), (3, 2)) = (1, 2). If either value is NaN, the comparison is false
        /// and v2's component is taken.
        /// </summary>
        public static void Min( ref Vector2D v1, ref Vector2D v2, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X < v2.X ? v1.X : v2.X;
            result.Y = v1.Y < v2.Y ? v1.Y : v2.Y;
        }

        public static Vector2D Min( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X < v2.X ? v1.X : v2.X,
                    Y = v1.Y < v2.Y ? v1.Y : v2.Y
                };
        }

        public static void Max( ref Vector2D v1, ref Vector2D v2, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X > v2.X ? v1.X : v2.X;
            result.Y = v1.Y > v2.Y ? v1.Y : v2.Y;
        }

        public static Vector2D Max( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D()
                {
                    X = v1.X > v2.X ? v1.X : v2.X,
                    Y = v1.Y > v2.Y ? v1.Y : v2.Y
                };
        }

        /// <summary>
        /// amount is not clamped, so values outside [0, 1] extrapolate. From (0, 0) to (8, 4),
        /// amount 0.25 gives (2, 1) and amount 2 gives (16, 8).
        /// </summary>
        public static void Lerp( ref Vector2D v1, ref Vector2D v2, double amount, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X + ( ( v2.X - v1.X ) * amount );
            result.Y = v1.Y + ( ( v2.Y - v1.Y ) * amount );
        }

        public static Vector2D Lerp( Vector2D v1, Vector2D v2, double amount )
        {
            return new Vector2D()
                {
                    X = v1.X + ( ( v2.X - v1.X ) * amount ),
                    Y = v1.Y + ( ( v2.Y - v1.Y ) * amount )
                };
        }

        /// <summary>
        /// Skips the square root of Length. It orders vectors by length the same way Length does,
        /// so it is enough for comparisons.
        /// </summary>
        public double LengthSquared()
        {
            return ( ( X * X ) + ( Y * Y ) );
        }

        public double Length()
        {
            return Math.Sqrt( ( X * X ) + ( Y * Y ) );
        }

        /// <summary>
        /// Combines the component hashes by addition. Vectors that are equal under Equals therefore
        /// hash alike, while swapped pairs such as (1, 2) and (2, 1) also share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ( this.X.GetHashCode() + this.Y.GetHashCode() );
        }

        /// <summary>
        /// Explicit because each double is narrowed to float, which can lose precision or overflow
        /// to infinity.
        /// </summary>
        public static explicit operator Microsoft.Xna.Framework.Vector2( Vector2D v )
        {
            return new Microsoft.Xna.Framework.Vector2( (float)v.X, (float)v.Y );
        }

        /// <summary>
        /// The (int) casts truncate toward zero, so (−1.7, 2.9) becomes (−1, 2).
        /// </summary>
        public static explicit operator Vector2I( Vector2D v )
        {
            return new Vector2I( (int)v.X, (int)v.Y );
        }

        /// <summary>
        /// Implicit because widening float to double represents every value exactly.
        /// </summary>
        public static implicit operator Vector2D( Microsoft.Xna.Framework.Vector2 v )
        {
            return new Vector2D( v.X, v.Y );
        }

        /// <summary>
        /// Returns true only for a boxed Vector2D with equal components. A boxed XNA Vector2 is a
        /// different type and compares unequal, even though an implicit conversion exists.
        /// </summary>
        public override bool Equals( object obj )
        {
            bool isEqual = false;
            if ( obj is Vector2D )
            {
                isEqual = Equals( (Vector2D)obj );
            }
            return isEqual;
        }

        public bool Equals( Vector2D other )
        {
            return (this.X == other.X) && (this.Y == other.Y);
        }

        /// <summary>
        /// Sum of the component products: (1, 2) · (3, 4) = 3 + 8 = 11.
        /// </summary>
        public static void Dot( ref Vector2D v1, ref Vector2D v2, out double result )
        {
            result = ( v1.X * v2.X ) + ( v1.Y * v2.Y );
        }

        public static double Dot( Vector2D v1, Vector2D v2 )
        {
            return ( ( v1.X * v2.X ) + ( v1.Y * v2.Y ) );
        }

        /// <summary>
        /// The result is built from the inputs before it is assigned, so the same variable may be
        /// passed as v1 and as result.
        /// </summary>
        public static void Divide( ref Vector2D v1, double v2, out Vector2D result )
        {
            double reciprocal = 1f / v2;
            result = new Vector2D( v1.X * reciprocal, v1.Y * reciprocal );

        }

        public static void Divide( ref Vector2D v1, ref Vector2D v2, out Vector2D result )
        {
            result = new Vector2D( v1.X / v2.X, v1.Y / v2.Y );
        }

        public static Vector2D Divide( Vector2D v1, double v2 )
        {
            double reciprocal = 1f / v2;
            return new Vector2D( v1.X * reciprocal, v1.Y * reciprocal );

        }

        public static Vector2D Divide( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D( v1.X / v2.X, v1.Y / v2.Y );
        }

        /// <summary>
        /// Squared Euclidean distance: (0, 0) and (3, 4) give 9 + 16 = 25, and Distance returns its
        /// square root, 5.
        /// </summary>
        public static void DistanceSquared( ref Vector2D v1, ref Vector2D v2, out double result )
        {
            var v1minusv2X = v1.X - v2.X;
            var v1minusv2Y = v1.Y - v2.Y;
            result = (v1minusv2X*v1minusv2X) + (v1minusv2Y*v1minusv2Y);
        }

        public static double DistanceSquared( Vector2D v1, Vector2D v2 )
        {
            var v1minusv2X = v1.X - v2.X;
            var v1minusv2Y = v1.Y - v2.Y;
            return (v1minusv2X * v1minusv2X) + (v1minusv2Y * v1minusv2Y);
        }

        public static void Distance( ref Vector2D v1, ref Vector2D v2, out double result )
        {
            var v1minusv2X = v1.X - v2.X;
            var v1minusv2Y = v1.Y - v2.Y;
            var distanceSquared = (v1minusv2X*v1minusv2X) + (v1minusv2Y*v1minusv2Y);
            result = Math.Sqrt( distanceSquared );
        }

        public static double Distance( Vector2D v1, Vector2D v2 )
        {
            var v1minusv2X = v1.X - v2.X;
            var v1minusv2Y = v1.Y - v2.Y;
            var distanceSquared = (v1minusv2X * v1minusv2X) + (v1minusv2Y * v1minusv2Y);
            return Math.Sqrt( distanceSquared );
        }

        /// <summary>
        /// Each component is capped at max first and then raised to min, so min wins when it
        /// exceeds max. For example, value 5 with min 10 and max 0 becomes 0, then 10. Locals hold
        /// the values until the end, so result may share a variable with v1.
        /// </summary>
        public static void Clamp( ref Vector2D v1, ref Vector2D min, ref Vector2D max, out Vector2D result )
        {
            var resultX = v1.X;
            resultX = resultX > max.X ? max.X : resultX;
            resultX = resultX < min.X ? min.X : resultX;
            var resultY = v1.Y;
            resultY = resultY > max.Y ? max.Y : resultY;
            resultY = resultY < min.Y ? min.Y : resultY;
            result = new Vector2D( resultX, resultY );
        }

        public static Vector2D Clamp( Vector2D v1, Vector2D min, Vector2D max )
        {
            Vector2D result = new Vector2D();
            var resultX = v1.X;
            resultX = resultX > max.X ? max.X : resultX;
            resultX = resultX < min.X ? min.X : resultX;
            var resultY = v1.Y;
            resultY = resultY > max.Y ? max.Y : resultY;
            resultY = resultY < min.Y ? min.Y : resultY;
            result.X = resultX;
            result.Y = resultY;
            return result;
        }

        /// <summary>
        /// Catmull-Rom spline segment between v2 and v3, with v1 and v4 shaping the tangents.
        /// Amount 0 returns v2 and amount 1 returns v3: at 1 the v1 and v4 terms cancel, and the v3
        /// terms sum to 2 × v3, which 0.5 halves. amount is not clamped.
        /// </summary>
        public static void CatmullRom( ref Vector2D v1, ref Vector2D v2, ref Vector2D v3, ref Vector2D v4, double amount, out Vector2D result )
        {
            double squared = amount * amount;
            double cubed = amount * squared;
            result = new Vector2D();
            result.X = 0.5 * ( ( ( ( ( 2f * v2.X ) + ( ( -v1.X + v3.X ) * amount ) ) + ( ( ( ( ( 2f * v1.X ) - ( 5f * v2.X ) ) + ( 4f * v3.X ) ) - v4.X ) * squared ) ) + ( ( ( ( ( -v1.X + ( 3f * v2.X ) ) - ( 3f * v3.X ) ) + v4.X ) * cubed ) ) ) );
            result.Y = 0.5 * ( ( ( ( ( 2f * v2.Y ) + ( ( -v1.Y + v3.Y ) * amount ) ) + ( ( ( ( ( 2f * v1.Y ) - ( 5f * v2.Y ) ) + ( 4f * v3.Y ) ) - v4.Y ) * squared ) ) + ( ( ( ( ( -v1.Y + ( 3f * v2.Y ) ) - ( 3f * v3.Y ) ) + v4.Y ) * cubed ) ) ) );
        }

        public static Vector2D CatmullRom( Vector2D v1, Vector2D v2, Vector2D v3, Vector2D v4, double amount )
        {
            Vector2D result = new Vector2D();
            double squared = amount * amount;
            double cubed = amount * squared;
            result.X = 0.5 * ( ( ( ( ( 2f * v2.X ) + ( ( -v1.X + v3.X ) * amount ) ) + ( ( ( ( ( 2f * v1.X ) - ( 5f * v2.X ) ) + ( 4f * v3.X ) ) - v4.X ) * squared ) ) + ( ( ( ( ( -v1.X + ( 3f * v2.X ) ) - ( 3f * v3.X ) ) + v4.X ) * cubed ) ) ) );
            result.Y = 0.5 * ( ( ( ( ( 2f * v2.Y ) + ( ( -v1.Y + v3.Y ) * amount ) ) + ( ( ( ( ( 2f * v1.Y ) - ( 5f * v2.Y ) ) + ( 4f * v3.Y ) ) - v4.Y ) * squared ) ) + ( ( ( ( ( -v1.Y + ( 3f * v2.Y ) ) - ( 3f * v3.Y ) ) + v4.Y ) * cubed ) ) ) );
            return result;
        }

        /// <summary>
        /// Computes v1 + amount1(v2 − v1) + amount2(v3 − v1). Weights (0, 0) give v1, (1, 0) give
        /// v2, (0, 1) give v3, and (1/3, 1/3) give the triangle's centroid.
        /// </summary>
        public static void Barycentric( ref Vector2D v1, ref Vector2D v2, ref Vector2D v3, double amount1, double amount2, out Vector2D result )
        {
            result = new Vector2D();
            result.X = v1.X + ( amount1 * ( v2.X - v1.X ) ) + ( amount2 * ( v3.X - v1.X ) );
            result.Y = v1.Y + ( amount1 * ( v2.Y - v1.Y ) ) + ( amount2 * ( v3.Y - v1.Y ) );
        }
        public static Vector2D Barycentric( Vector2D v1, Vector2D v2, Vector2D v3, double amount1, double amount2 )
        {
            return new Vector2D()
            {
                X = v1.X + ( amount1 * ( v2.X - v1.X ) ) + ( amount2 * ( v3.X - v1.X ) ),
                Y = v1.Y + ( amount1 * ( v2.Y - v1.Y ) ) + ( amount2 * ( v3.Y - v1.Y ) )
            };

        }
        /// <summary>
        /// The new vector is built before it is assigned, so result may be the same variable as
        /// either input.
        /// </summary>
        public static void Add( ref Vector2D v1, ref Vector2D v2, out Vector2D result )
        {
            result = new Vector2D( v1.X + v2.X, v1.Y + v2.Y );
        }

        public static Vector2D Add( Vector2D v1, Vector2D v2 )
        {
            return new Vector2D( v1.X + v2.X, v1.Y + v2.Y );
        }

        /// <summary>
        /// Runs once, before the first use of the type, filling the fields behind One, UnitX, UnitY
        /// and Zero.
        /// </summary>
        static Vector2D()
        {
            _unitX = new Vector2D( 1d, 0d );
            _unitY = new Vector2D( 0d, 1d );
            _one = new Vector2D( 1d );
            _zero = new Vector2D( 0d );
        }

        /// <summary>
        /// Returns a copy of (1, 1). Changing the copy leaves later calls unaffected.
        /// </summary>
        public static Vector2D One
        {
            get
            {
                return _one;
            }
        }

        public static Vector2D UnitX
        {
            get
            {
                return _unitX;
            }
        }

        public static Vector2D UnitY
        {
            get
            {
                return _unitY;
            }
        }

        public static Vector2D Zero
        {
            get
            {
                return _zero;
            }
        }
        
        #region IXmlSerializable<Vector2D> Members

        /// <summary>
        /// Writes a "Vector2D" element with x and y attributes. The name attribute is added only
        /// when name is non-empty, and XmlExtensions.Parse uses it as the dictionary key. Without
        /// it, the element name is the key.
        /// </summary>
        public System.Xml.Linq.XElement ToXml(string name = null)
        {
            var result = new System.Xml.Linq.XElement( "Vector2D",
                new System.Xml.Linq.XAttribute( "x", this.X ), new System.Xml.Linq.XAttribute( "y", this.Y ) );
            if ( !string.IsNullOrEmpty(name) )
                result.Add( new System.Xml.Linq.XAttribute( "name", name ) );
            return result;
        }

        /// <summary>
        /// Overwrites only the components whose attribute is present, passing the current value to
        /// AttributeToDouble as its fallback. A missing attribute therefore keeps the existing
        /// value, which is 0 on a new Vector2D(). Because the struct mutates itself, the variable
        /// it is called on changes and a copy is returned.
        /// </summary>
        public Vector2D FromXml( System.Xml.Linq.XElement xml )
        {
            if ( xml.Attribute( "x" ) != null )
                this.X = xml.AttributeToDouble( "x", this.X );
            if ( xml.Attribute( "y" ) != null )
                this.Y = xml.AttributeToDouble( "y", this.Y );
            return this;
        }

        /// <summary>
        /// Serializes target, not this instance, and adds no name attribute.
        /// </summary>
        public System.Xml.Linq.XElement ToXml( Vector2D target )
        {
            return target.ToXml();
        }

        #endregion
    }
}
