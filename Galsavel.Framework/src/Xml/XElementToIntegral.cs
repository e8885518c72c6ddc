/*
 * Parses element text with the invariant culture, so "1.5" reads the same under any locale. ToBool
 * accepts "True" or "False" without regard to case. Malformed text throws from Convert.
 */
using System.Xml.Linq;
using System;
using System.Globalization;
using Galsavel.Framework;

namespace Galsavel.Framework.Xml
{
	public static class XElementToIntegral
	{
		public static int ToInt(this XElement ele)
		{
			return Convert.ToInt32(ele.Value, CultureInfo.InvariantCulture);
		}

		public static long ToLong(this XElement ele)
		{
			return Convert.ToInt64(ele.Value, CultureInfo.InvariantCulture);
		}

		public static float ToFloat(this XElement ele)
		{
			return Convert.ToSingle(ele.Value, CultureInfo.InvariantCulture);
		}

		public static double ToDouble(this XElement ele)
		{
			return Convert.ToDouble(ele.Value, CultureInfo.InvariantCulture);
		}

		public static bool ToBool(this XElement ele)
		{
			return Convert.ToBoolean(ele.Value, CultureInfo.InvariantCulture);
		}
	}
}
