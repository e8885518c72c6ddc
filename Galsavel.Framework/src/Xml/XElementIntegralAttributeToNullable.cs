/*
 * Reads a named attribute of an element and converts its text to int, long, float, double or bool
 * with the invariant culture, returning null when the element has no such attribute. Each method
 * looks the attribute up and passes its Value to the matching Convert call only when the attribute
 * exists. Because of this, a missing attribute and a stored zero or false stay distinguishable.
 * The methods share no state and can be called in any order. A present but malformed value is not
 * caught here and reaches the caller as the exception Convert throws.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace Galsavel.Framework.Xml
{
    /// <summary>
    /// Extension methods for retrieving numeric values from a XElement.
    /// </summary>
    public static class XElementIntegralAttributeToNullable
    {
        /// <summary>
        /// Gets the specified attribute as a 32-bit integer value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>Attribute's value as a 32-bit integer, or 'null' if it doesn't exist.</returns>
        public static int? AttributeToInt(this XElement ele, string name)
        {
            // The string name converts implicitly to an XName with no namespace, so an attribute
            // declared in a namespace is not found and the method returns null.
            XAttribute att = ele.Attribute(name);

            // The invariant culture fixes the format: "42" gives 42 on any machine, while "4.2",
            // an empty value or a number beyond the Int32 range throws instead of returning null.
            if (att != null) return Convert.ToInt32(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return null;
        }

        /// <summary>
        /// Gets the specified attribute as a 64-bit integer value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>Attribute's value as a 64-bit integer, or 'null' if it doesn't exist.</returns>
        public static long? AttributeToLong(this XElement ele, string name)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToInt64(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return null;
        }

        /// <summary>
        /// Gets the specified attribute as a floating point value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>Attribute's value as a floating point, or 'null' if it doesn't exist.</returns>
        public static float? AttributeToFloat(this XElement ele, string name)
        {
            XAttribute att = ele.Attribute(name);

            // With the invariant culture a period is the decimal separator, so "1.5" reads as 1.5
            // even on a system whose locale writes 1,5.
            if (att != null) return Convert.ToSingle(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return null;
        }

        /// <summary>
        /// Gets the specified attribute as a double precision floating point value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>Attribute's value as a double precision floating point, or 'null' if it doesn't exist.</returns>
        public static double? AttributeToDouble(this XElement ele, string name)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToDouble(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return null;
        }

        /// <summary>
        /// Gets the specified attribute as a boolean value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <returns>Attribute's value as a boolean, or 'null' if it doesn't exist.</returns>
        public static bool? AttributeToBool(this XElement ele, string name)
        {
            XAttribute att = ele.Attribute(name);

            // Convert.ToBoolean accepts "true" or "false" in any letter case; "1", "yes" or an
            // empty value throws FormatException.
            if (att != null) return Convert.ToBoolean(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return null;
        }
    }
}
