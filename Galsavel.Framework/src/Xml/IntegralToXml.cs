/*
 * Turns numbers and booleans into elements named after their .NET type: Int32, Int64, Single,
 * Double or Boolean. The text is written in the invariant culture, which XElementToIntegral reads
 * back. The optional name goes to XmlHelper.AddNameTo.
 */
using System.Xml.Linq;
using System;
using System.Globalization;
using Galsavel.Framework;

namespace Galsavel.Framework.Xml
{
	public static class IntegralToXml
	{
		public static XElement ToXml( this int value, string name = null )
		{
			XElement xml = new XElement("Int32");
			// Using the invariant culture keeps the output free of locale group separators, so
			// ToInt can read it back.
			xml.Value = value.ToString(CultureInfo.InvariantCulture);

			XmlHelper.AddNameTo(xml, name);
			return xml;
		}

		public static XElement ToXml( this long value, string name = null )
		{
			XElement xml = new XElement("Int64");
			xml.Value = value.ToString(CultureInfo.InvariantCulture);

			XmlHelper.AddNameTo(xml, name);
			return xml;
		}

		public static XElement ToXml( this float value, string name = null )
		{
			XElement xml = new XElement("Single");
			xml.Value = value.ToString(CultureInfo.InvariantCulture);

			XmlHelper.AddNameTo(xml, name);
			return xml;
		}

		public static XElement ToXml( this double value, string name = null )
		{
			XElement xml = new XElement("Double");
			xml.Value = value.ToString(CultureInfo.InvariantCulture);

			XmlHelper.AddNameTo(xml, name);
			return xml;
		}

		public static XElement ToXml( this bool value, string name = null )
		{
			XElement xml = new XElement("Boolean");
			// Boolean text is written as "True" or "False", which ToBool parses.
			xml.Value = value.ToString(CultureInfo.InvariantCulture);

			XmlHelper.AddNameTo(xml, name);
			return xml;
		}
	}
}
