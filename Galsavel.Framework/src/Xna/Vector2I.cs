/*
 * Holds an integer 2D point with conversions to and from XNA vectors and points,
 * System.Drawing.Point and Vector2D, value equality, basic arithmetic and XML round-tripping.
 * Float sources are truncated toward zero, so those conversions are explicit, while int-to-int
 * point conversions are implicit.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Galsavel.Framework.Xml;
using System.Xml.Linq;

namespace Galsavel.Framework.Xna
{
  public struct Vector2I : IEquatable<Vector2I>, IXmlSerializable<Vector2I>
  {
    public int X;
    public int Y;

    public Vector2I(int x, int y)
    {
      this.X = x;
      this.Y = y;
    }

    public Vector2I(Vector2 vector)
    {
      // The cast truncates toward zero: (2.9, -1.7) gives (2, -1).
      this.X = (int)vector.X;
      this.Y = (int)vector.Y;
    }

    public Vector2I(Vector3 vector)
    {
      this.X = (int)vector.X;
      this.Y = (int)vector.Y;
    }

    public static explicit operator Vector2(Vector2I v)
    {
      return new Vector2(v.X, v.Y);
    }

    public static implicit operator Vector2D(Vector2I v)
    {
      return new Vector2D(v.X, v.Y);
    }

    public static explicit operator Vector2I(Vector2 v)
    {
      return new Vector2I((int)v.X, (int)v.Y);
    }

    public static implicit operator Point( Vector2I v )
    {
      return new Point( v.X, v.Y );
    }

    public static implicit operator Vector2I( Point v )
    {
      return new Vector2I( v.X, v.Y );
    }

    public static implicit operator System.Drawing.Point( Vector2I v )
    {
      return new System.Drawing.Point( v.X, v.Y );
    }

    public static implicit operator Vector2I( System.Drawing.Point v )
    {
      return new Vector2I( v.X, v.Y );
    }

    #region Equals
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      // Any boxed value that is not a Vector2I gives null here, so comparing to another type
      // returns false rather than throwing.
      Vector2I? p = obj as Vector2I?;
      if (p == null)
      {
        return false;
      }

      return (X == p.Value.X && Y == p.Value.Y);
    }

    public bool Equals(Vector2I p)
    {
      if ((object)p == null)
      {
        return false;
      }

      return (X == p.X && Y == p.Y);
    }

    public static bool operator ==(Vector2I a, Vector2I b)
    {
      if( object.ReferenceEquals( a, b ) )
      {
        return true;
      }

      if( (object) a == null || (object) b == null )
      {
        return false;
      }

      return ( a.X == b.X && a.Y == b.Y );
    }

    public static bool operator !=(Vector2I a, Vector2I b)
    {
      return !( a == b );
    }
    #endregion

    /// <summary>
    /// Same sum as the by-value overload, read and written through references; in the default
    /// unchecked context int.MaxValue + 1 wraps to int.MinValue.
    /// </summary>
    public static void Add(ref Vector2I v1, ref Vector2I v2, out Vector2I result)
    {
      result = new Vector2I(v1.X + v2.X, v1.Y + v2.Y);
    }

    public static Vector2I Add(Vector2I v1, Vector2I v2)
    {
      return new Vector2I(v1.X + v2.X, v1.Y + v2.Y);
    }

    public static void Negate(ref Vector2I value, out Vector2I result)
    {
      result = new Vector2I();
      result.X = -value.X;
      result.Y = -value.Y;
    }

    public static Vector2I Negate(Vector2I value)
    {
      Vector2I result = new Vector2I();
      result.X = -value.X;
      result.Y = -value.Y;
      return result;
    }

    public static Vector2I operator + (Vector2I v1, Vector2I v2)
    {
      Vector2I result = new Vector2I();
      result.X = v1.X + v2.X;
      result.Y = v1.Y + v2.Y;
      return result;
    }

    public static Vector2I operator - (Vector2I value)
    {
      Vector2I result = new Vector2I();
      result.X = -value.X;
      result.Y = -value.Y;
      return result;

    }

    public static Vector2I operator - (Vector2I v1, Vector2I v2)
    {
      Vector2I result = new Vector2I();
      result.X = v1.X - v2.X;
      result.Y = v1.Y - v2.Y;
      return result;
    }

    /// <summary>
    /// Equal vectors give equal hashes as Equals requires; (3,5) and (5,3) both give 6, and any
    /// (a,a) gives 0.
    /// </summary>
    public override int GetHashCode()
    {
      return X ^ Y;
    }

    public override string ToString()
    {
      CultureInfo currentCulture = CultureInfo.CurrentCulture;
      // Doubled braces are literal, so (3,5) prints as {X:3 Y:5}.
      return string.Format(currentCulture, "{{X:{0} Y:{1}}}", new object[]
            {
                this.X.ToString(currentCulture),
                this.Y.ToString(currentCulture)
            });
    }

    #region IXmlSerializable

    /// <summary>
    /// Writes a Vector2I element with x and y attributes and adds a name attribute only when one is
    /// given: (3,5) with "pos" gives &lt;Vector2I x="3" y="5" name="pos" /&gt;.
    /// </summary>
    public XElement ToXml(string name = null)
    {
      var xml = new XElement("Vector2I",
                new XAttribute("x", X),
                new XAttribute("y", Y));

      if (!string.IsNullOrEmpty(name))
      {
        xml.Add(new XAttribute("name", name));
      }

      return xml;
    }

    /// <summary>
    /// Overwrites only the fields whose attributes are present and returns a copy of this; on a
    /// struct reached through a copy, such as a property value, only that copy changes, so use the
    /// returned value.
    /// </summary>
    public Vector2I FromXml(XElement xml)
    {
       if (xml.Attribute("x") != null)
       {
        X = xml.AttributeToInt( "x", X );
       }
       if (xml.Attribute("y") != null)
       {
        Y = xml.AttributeToInt( "y", Y );
       }
       return this;
    } 

    /// <summary>
    /// Serializes the given vector, not this one, without a name attribute.
    /// </summary>
    public XElement ToXml(Vector2I target)
    {
      return target.ToXml();
    }

    #endregion
  }
}
