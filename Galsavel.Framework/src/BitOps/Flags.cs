/*
 * A test is true only when every bit of flag is set in value: IsSet(6, 3) is false because 6 & 3
 * is 2.
 */
using System;

namespace Galsavel.Framework.BitOps
{
	public static class Flags
	{
		public static bool IsSet( byte val, int flag )
		{
			return (val & flag) == flag;
		}

		public static bool IsSet( int value, int flag )
		{
			return (value & flag) == flag;
		}

		public static bool IsSet( object value, object flag )
		{
			return ((int)value & (int)flag) == (int)flag;
		}
	}
}
