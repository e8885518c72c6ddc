/*
 * Turns a sequence of serializable objects, or of int, long, float, double or bool values, into
 * one Enumeration element. Each overload writes a valueType attribute holding the CLR type name
 * and appends one child per item, in enumeration order, taken from that item's own ToXml. It then
 * passes the element and the optional name to XmlHelper.AddNameTo. The overloads differ only in
 * element type; the generic one requires T to implement IXmlSerializable<T>.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
    public static class IEnumerableToXml
    {
        /// <summary>
        /// Creates a new Enumeration from the specified IEnumerable of
        /// IXmlSerializable.
        /// </summary>
        /// <typeparam name="T">Type of IEnumerable, must be IXmlSerializable.</typeparam>
        /// <param name="collection">The collection of IXmlSerializable to convert to XML.</param>
        /// <param name="name">Optional name of the enumeration.</param>
        /// <returns>An XML Enumeration containing the specified objects.</returns>
        public static XElement ToXml<T>(this IEnumerable<T> collection, string name = null)
            where T : IXmlSerializable<T>
        {
            // typeof(T).Name is the short name without its namespace; for a generic T such as
            // Pair<int> it is "Pair`1", so the generic argument is not recorded.
            XElement eleCollection = new XElement("Enumeration", new XAttribute("valueType", typeof(T).Name));

            IXmlSerializable<T> serializable;
            foreach (T obj in collection)
            {
                // Reads each item through the interface, so a value-type T is boxed once per item.
                serializable = obj;
                // Children appear in the order the sequence yields them; an empty sequence adds no
                // item children.
                eleCollection.Add(serializable.ToXml());
            }

            // The optional name, null when omitted, reaches XmlHelper.AddNameTo only after all
            // children are added.
            XmlHelper.AddNameTo(eleCollection, name);

            return eleCollection;
        }

        /// <summary>
        /// Creates a new Enumeration from the specified IEnumerable of 32-bit integers.
        /// </summary>
        /// <param name="collection">The IEnumerable of 32-bit integers to convert.</param>
        /// <param name="name">Optional name of the enumeration.</param>
        /// <returns>An XML Enumeration containing the specified 32-bit integers.</returns>
        public static XElement ToXml(this IEnumerable<int> collection, string name = null)
        {
            // typeof(int).Name is "Int32", so the attribute records the CLR name instead of the C#
            // keyword.
            XElement eleCollection = new XElement("Enumeration", new XAttribute("valueType", typeof(int).Name));

            // A null collection throws NullReferenceException at this foreach before anything is
            // returned.
            foreach (int value in collection)
            {
                // Each value is converted by its own ToXml extension and added as one child.
                eleCollection.Add(value.ToXml());
            }

            XmlHelper.AddNameTo(eleCollection, name);

            return eleCollection;
        }

        /// <summary>
        /// Creates a new Enumeration from the specified IEnumerable of 64-bit integers.
        /// </summary>
        /// <param name="collection">The IEnumerable of 64-bit integers to convert.</param>
        /// <param name="name">Optional name of the enumeration.</param>
        /// <returns>An XML Enumeration containing the specified 64-bit integers.</returns>
        public static XElement ToXml(this IEnumerable<long> collection, string name = null)
        {
            // valueType becomes "Int64".
            XElement eleCollection = new XElement("Enumeration", new XAttribute("valueType", typeof(long).Name));

            foreach (long value in collection)
            {
                eleCollection.Add(value.ToXml());
            }

            XmlHelper.AddNameTo(eleCollection, name);

            return eleCollection;
        }

        /// <summary>
        /// Creates a new Enumeration from the specified IEnumerable of floating point values.
        /// </summary>
        /// <param name="collection">The IEnumerable of floating point values to convert.</param>
        /// <param name="name">Optional name of the enumeration.</param>
        /// <returns>An XML Enumeration containing the specified floating point values.</returns>
        public static XElement ToXml(this IEnumerable<float> collection, string name = null)
        {
            // valueType becomes "Single", the CLR name behind float.
            XElement eleCollection = new XElement("Enumeration", new XAttribute("valueType", typeof(float).Name));

            foreach (var value in collection)
            {
                eleCollection.Add(value.ToXml());
            }

            XmlHelper.AddNameTo(eleCollection, name);

            return eleCollection;
        }

        /// <summary>
        /// Creates a new Enumeration from the specified IEnumerable of double precision floating point values.
        /// </summary>
        /// <param name="collection">The IEnumerable of double precision floating point values to convert.</param>
        /// <param name="name">Optional name of the enumeration.</param>
        /// <returns>An XML Enumeration containing the specified double precision floating point values.</returns>
        public static XElement ToXml(this IEnumerable<double> collection, string name = null)
        {
            // valueType becomes "Double".
            XElement eleCollection = new XElement("Enumeration", new XAttribute("valueType", typeof(double).Name));

            foreach (var value in collection)
            {
                eleCollection.Add(value.ToXml());
            }

            XmlHelper.AddNameTo(eleCollection, name);

            return eleCollection;
        }

        /// <summary>
        /// Creates a new Enumeration from the specified IEnumerable of boolean values.
        /// </summary>
        /// <param name="collection">The IEnumerable of boolean values to convert.</param>
        /// <param name="name">Optional name of the enumeration.</param>
        /// <returns>An XML Enumeration containing the specified boolean values</returns>
        public static XElement ToXml(this IEnumerable<bool> collection, string name = null)
        {
            // valueType becomes "Boolean".
            XElement eleCollection = new XElement("Enumeration", new XAttribute("valueType", typeof(bool).Name));

            foreach (bool value in collection)
            {
                eleCollection.Add(value.ToXml());
            }

            XmlHelper.AddNameTo(eleCollection, name);

            return eleCollection;
        }
    }
}
