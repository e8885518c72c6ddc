// Stands in for XNA 4.0's Microsoft.Xna.Framework value types (Vector2, Vector3, Point, Rectangle,
// Color), with only the members the Galsavel framework uses.
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static Rectangle Empty
        {
            get { return new Rectangle(); }
        }

        public bool IsEmpty
        {
            get { return X == 0 && Y == 0 && Width == 0 && Height == 0; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
        }
    }

    /// <summary>A colour as four bytes, red, green, blue and alpha.</summary>
    public struct Color
    {
        /// <summary>
        /// R, G, B and A are public byte fields here, while XNA's Color exposes them as properties
        /// over a single packed uint, PackedValue, which this stub does not have at all.
        /// </summary>
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
        }

        private static byte Clamp(int value)
        {
            return (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
        }

        public static Color White
        {
            get { return new Color(255, 255, 255, 255); }
        }
    }
}
