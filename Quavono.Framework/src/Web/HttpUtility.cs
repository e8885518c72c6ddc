/*
 * Decodes percent escapes in a string: each % followed by two hex digits becomes the character
 * with that code, and all other characters are copied unchanged.
 */
namespace Quavono.Framework.Web
{
	public static class HttpUtility
	{
		public static string UrlDecode(string path)
		{
			string ret=string.Empty;
			
			for (int i=0;i<path.Length;i++)
			{
				char c=path[i];
				if (c=='%' && (i+2)<path.Length && path[i+1].IsHex() && path[i+2].IsHex())
				{
					ret+=(char)int.Parse(path.Substring(i+1,2),System.Globalization.NumberStyles.HexNumber);
					i+=2;
				}
				else
				{
					ret+=path[i];
				}
			}
			
			return ret;
		}
	}
}
