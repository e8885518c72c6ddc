/*
 * Extension methods that convert a string to UTF-8 bytes and back through one shared encoder.
 */
using System.Text;

namespace Galsavel.Framework.Text
{
	public static class StringByteArray
	{
		static UTF8Encoding encoding = new UTF8Encoding();

		public static byte[] ToByteArray( this string str )
		{
			return encoding.GetBytes(str);
		}

		public static string ToText( this byte[] array )
		{
			return encoding.GetString(array);
		}
	}
}
