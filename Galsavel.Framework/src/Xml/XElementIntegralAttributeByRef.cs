/*
 * Reads an attribute by name and, only when it exists, converts its text with the invariant
 * culture into the caller's variable, so a missing attribute leaves the prior value as a default.
 * Malformed text makes Convert throw a FormatException and leaves the variable unchanged.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace Galsavel.Framework.Xml
{
	/// <summary>
	/// Converts XML attribute to integral values, sets given variable by ref
	/// </summary>
	public static class XElementIntegralAttributeByRef
	{
    public static void AttributeToInt(this XElement ele, string name, ref int value)
    {
      if (ele.Attribute(name) != null)
      {
        value = Convert.ToInt32(ele.Attribute(name).Value, CultureInfo.InvariantCulture);
      }
    }

    public static void AttributeToLong(this XElement ele, string name, ref long value)
    {
      if (ele.Attribute(name) != null)
      {
        value = Convert.ToInt64(ele.Attribute(name).Value, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Invariant parsing reads a comma as a group separator, so "1,5" yields 15 here and in
    /// AttributeToDouble.
    /// </summary>
    public static void AttributeToFloat(this XElement ele, string name, ref float value)
    {
      if (ele.Attribute(name) != null)
      {
        value = Convert.ToSingle(ele.Attribute(name).Value, CultureInfo.InvariantCulture);
      }
    }

    public static void AttributeToDouble(this XElement ele, string name, ref double value)
    {
      if (ele.Attribute(name) != null)
      {
        value = Convert.ToDouble(ele.Attribute(name).Value, CultureInfo.InvariantCulture);
      }
    }

    public static void AttributeToBool(this XElement ele, string name, ref bool value)
    {
      if (ele.Attribute(name) != null)
      {
        // Accepts only "true" or "false" in any letter case; "1" throws.
        value = Convert.ToBoolean(ele.Attribute(name).Value, CultureInfo.InvariantCulture);
      }
    }
	}
}
