using System;
using System.Xml.Linq;
using System.Globalization;

namespace Galsavel.Framework.Xml
{
    /// <summary>
    /// Extension methods for retrieving numeric values from a XElement.
    /// </summary>
    public static class XElementIntegralAttributeToValue
    {
        /// <summary>
        /// Gets the specified attribute as a 32-bit integer value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Value to be returned if the attribute didn't exist.</param>
        /// <returns>Attribute's value as a 32-bit integer, or <paramref name="defaultValue"/> if it didn't exist.</returns>
        public static int AttributeToInt(this XElement ele, string name, int defaultValue)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToInt32(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        /// <summary>
        /// Gets the specified attribute as a 64-bit integer value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Value to be returned if the attribute didn't exist.</param>
        /// <returns>Attribute's value as a 64-bit integer, or <paramref name="defaultValue"/> if it didn't exist.</returns>
        public static long AttributeToLong(this XElement ele, string name, long defaultValue)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToInt64(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        /// <summary>
        /// Gets the specified attribute as a floating point value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Value to be returned if the attribute didn't exist.</param>
        /// <returns>Attribute's value as a floating point, or <paramref name="defaultValue"/> if it didn't exist.</returns>
        public static float AttributeToFloat(this XElement ele, string name, float defaultValue)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToSingle(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        /// <summary>
        /// Gets the specified attribute as a double precision floating point value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Value to be returned if the attribute didn't exist.</param>
        /// <returns>Attribute's value as a double precision floating point, or <paramref name="defaultValue"/> if it didn't exist.</returns>
        public static double AttributeToDouble(this XElement ele, string name, double defaultValue)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToDouble(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return defaultValue;
        }

        /// <summary>
        /// Gets the specified attribute as a boolean value.
        /// </summary>
        /// <param name="ele">Element to get the attribute value from.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Value to be returned if the attribute didn't exist.</param>
        /// <returns>Attribute's value as a boolean, or <paramref name="defaultValue"/> if it didn't exist.</returns>
        public static bool AttributeToBool(this XElement ele, string name, bool defaultValue)
        {
            XAttribute att = ele.Attribute(name);

            if (att != null) return Convert.ToBoolean(ele.Attribute(name).Value, CultureInfo.InvariantCulture);

            return defaultValue;
        }
    }
}
