/*
 * Fills collections from the direct child elements of an XML element, one item per child in
 * document order, and adds to whatever the collection already holds. Objects are built by calling
 * FromXml on a fresh instance of the item type, while numbers and booleans are converted by
 * XElementToIntegral. An element with no children adds nothing.
 */
namespace Galsavel.Framework.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public static class XElementToICollection
    {
        public static void FromXml<T>( this ICollection<T> collection, XElement ele ) where T : IXmlSerializable<T>
        {
            foreach ( XElement element in ele.Elements() )
            {
                // Activator needs T to have a public parameterless constructor or to be a struct;
                // what FromXml returns, not necessarily tmp itself, is what gets added.
                IXmlSerializable<T> tmp = Activator.CreateInstance<T>();
                collection.Add( tmp.FromXml( element ) );
            }
            return;
        }

        public static void ToCollection( this XElement ele, ICollection<int> target )
        {
            foreach ( XElement e in ele.Elements() )
            {
                target.Add( XElementToIntegral.ToInt( e ) );
            }
        }

        public static void ToCollection( this XElement ele, ICollection<long> target )
        {
            foreach ( XElement e in ele.Elements() )
            {
                target.Add( XElementToIntegral.ToLong( e ) );
            }
        }

        public static void ToCollection( this XElement ele, ICollection<float> target )
        {
            foreach ( XElement e in ele.Elements() )
            {
                target.Add( XElementToIntegral.ToFloat( e ) );
            }
        }

        public static void ToCollection( this XElement ele, ICollection<double> target )
        {
            foreach ( XElement e in ele.Elements() )
            {
                target.Add( XElementToIntegral.ToDouble( e ) );
            }
        }

        public static void ToCollection( this XElement ele, ICollection<bool> target )
        {
            foreach ( XElement e in ele.Elements() )
            {
                target.Add( XElementToIntegral.ToBool( e ) );
            }
        }
    }
}
