using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
    /// <summary>
    /// XML extension methods.
    /// </summary>
    public static class XmlExtensions
    {
        /// <summary>
        /// Parses all child elements of an element into a dictionary.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <returns>A key-value map that represents all child elements.</returns>
        public static Dictionary<string, object> ParseElements( this XElement root )
        {
            var dictionary = new Dictionary<string, object>();
            if ( !root.HasElements )
                return dictionary;
            foreach ( var ele in root.Elements() )
            {
                var temp = ele.Parse();
                dictionary[temp.Key ?? ele.Name.LocalName] = temp.Value; // unnamed: the element's name
            }
            return dictionary;
        }


        /// <summary>
        /// Parses the specified ele.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <returns>A key-value pair describing the element.</returns>
        public static KeyValuePair<string, object> Parse( this XElement ele )
        {
            string name = null;
            if ( ele.HasAttributes )
            {
                var nameAttr = ele.Attribute( "name" );
                if ( nameAttr != null )
                    name = nameAttr.Value;
            }

            switch ( ele.Name.LocalName )
            {
                case "Rectangle": return new KeyValuePair<string, object>( name, ele.ToRectangle() ) ;
                case "Vector2": return new KeyValuePair<string, object>( name, ele.ToVector2() );
                case "Int32": return new KeyValuePair<string, object>( name, ele.ToInt() );
                case "Int64": return new KeyValuePair<string, object>( name, ele.ToLong() );
                case "Single": return new KeyValuePair<string, object>( name, ele.ToFloat() );
                case "Double": return new KeyValuePair<string, object>( name, ele.ToDouble() );
                case "Boolean": return new KeyValuePair<string, object>( name, ele.ToBool() );
                case "Vector2I": return new KeyValuePair<string, object>( name, new Xna.Vector2I().FromXml( ele ) );
                case "Vector2D": return new KeyValuePair<string, object>( name, new Xna.Vector2D().FromXml( ele ) );
                case "TimeSpan": return new KeyValuePair<string, object>( name, ele.ToTimeSpan() );
                default: return new KeyValuePair<string, object>( name, ele );
            }
        }
        
        /// <summary>
        /// Attributes to string.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <param name="name">The name.</param>
        /// <returns>The value of the specified attribute, or null if its not exist.</returns>
        public static string AttributeToString( this XElement ele, string name )
        {
            var attribute = ele.Attribute( name );
            return (attribute != null ? ele.Attribute( name ).Value : null);
        }

        /// <summary>
        /// Toes the xml.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="name">The name.</param>
        /// <returns>An XML binding of the object.</returns>
        public static XElement ToXml( this Microsoft.Xna.Framework.Vector2 vector, string name = null )
        {
            var result = new XElement( "Vector2",
                new XAttribute( "x", vector.X ),
                new XAttribute( "y", vector.Y )
                );
            result.AddNameTo( name );
            return result;
        }


        /// <summary>
        /// Toes the vector2.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static Microsoft.Xna.Framework.Vector2? ToVector2( this XElement ele )
        {
            if ( ele.Attribute( "x" ) != null && ele.Attribute( "y" ) != null )
            {
                var tempX = ele.AttributeToFloat( "x" );
                var tempY = ele.AttributeToFloat( "y" );
                return new Microsoft.Xna.Framework.Vector2( tempX.Value, tempY.Value );
            }
            else
                return null;
        }

        /// <summary>
        /// Toes the vector2.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static Microsoft.Xna.Framework.Vector2 ToVector2( this XElement ele, Microsoft.Xna.Framework.Vector2 defaultValue )
        {
            var result = ele.ToVector2();
            if ( result != null )
                return result.Value;
            return defaultValue;
        }

        /// <summary>
        /// Toes the xml.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="name">The name.</param>
        /// <returns>An XML binding of the object.</returns>
        public static XElement ToXml( this Microsoft.Xna.Framework.Rectangle rect, string name = null )
        {
            var result = new XElement( "Rectangle",
                new XAttribute( "left", rect.X ),
                new XAttribute( "top", rect.Y ),
                new XAttribute( "width", rect.Width ),
                new XAttribute( "height", rect.Height )
                );
            result.AddNameTo( name );
            return result;
        }

        /// <summary>
        /// Toes the xml.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <param name="name">The name.</param>
        /// <returns>An XML binding of the object.</returns>
        public static XElement ToXml( this System.Drawing.Rectangle rect, string name = null )
        {
            var result = new XElement( "Rectangle",
                new XAttribute( "left", rect.X ),
                new XAttribute( "top", rect.Y ),
                new XAttribute( "width", rect.Width ),
                new XAttribute( "height", rect.Height )
                );
            result.AddNameTo( name );
            return result;
        }
        
        /// <summary>
        /// Toes the rectangle.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static Integration.Rect? ToRectangle( this XElement ele )
        {
            if ( ele.Attribute( "left" ) != null && ele.Attribute( "top" ) != null &&
                ele.Attribute( "width" ) != null && ele.Attribute( "height" ) != null )
            {
                var tempL = ele.AttributeToInt( "left" );
                var tempT = ele.AttributeToInt( "top" );
                var tempW = ele.AttributeToInt( "width" );
                var tempH = ele.AttributeToInt( "height" );
                return new Integration.Rect( tempL.Value, tempT.Value, tempW.Value, tempH.Value );
            }
            else
                return null;
        }

        /// <summary>
        /// Toes the rectangle.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static Integration.Rect ToRectangle( this XElement ele, Microsoft.Xna.Framework.Rectangle defaultValue )
        {
            var result = ele.ToRectangle();
            if ( result != null )
                return result.Value;
            return (Integration.Rect)defaultValue;
        }

        /// <summary>
        /// Toes the rectangle.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static Integration.Rect ToRectangle( this XElement ele, System.Drawing.Rectangle defaultValue )
        {
            var result = ele.ToRectangle();
            if ( result != null )
                return result.Value;
            return (Integration.Rect)defaultValue;
        }

        /// <summary>
        /// Toes the XML.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="name">The name.</param>
        /// <returns>An XML binding of the object.</returns>
        public static XElement ToXml( this TimeSpan time, string name = null )
        {
            var result = new XElement( "TimeSpan",
                new XAttribute( "duration", time.ToString( null, CultureInfo.InvariantCulture ) )
            );
            result.AddNameTo( name );
            return result;
        }

        /// <summary>
        /// Toes the time span.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static TimeSpan? ToTimeSpan( this XElement ele )
        {
            if ( ele.Attribute( "duration" ) != null )
            {
                var duration = ele.AttributeToString( "duration" );
                return TimeSpan.Parse( duration, CultureInfo.InvariantCulture );
            }
            return null;
        }

        /// <summary>
        /// Toes the time span.
        /// </summary>
        /// <param name="ele">The ele.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>An instance of the object deserialized from XML.</returns>
        public static TimeSpan ToTimeSpan( this XElement ele, TimeSpan defaultValue )
        {
            var result = ele.ToTimeSpan();
            if ( result != null )
                return result.Value;
            return defaultValue;
        }
    }
}
