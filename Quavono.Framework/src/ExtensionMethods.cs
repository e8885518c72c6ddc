/*
 * Adds two helpers: one renders a Web Forms control's output into a string through an
 * HtmlTextWriter over a StringBuilder, and one tests whether a char is a hex digit, 0 to 9 or A
 * to F in either case.
 */
using System.Web.UI;
using System.IO;
using System.Text;

namespace Quavono.Framework
{
    public static class UserControlExtensions
    {
        public static string RenderControl(this Control control)
        {
            StringBuilder result = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(result))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    control.RenderControl(htmlWriter);
                }
            }

            return result.ToString();
        }
    }
    
    public static class CharExtensions
    {
    	public static bool IsHex(this char c)
    	{
    		int code=(int)c;
    		return ((code>=48 && code<=57) || (code>=65 && code<=70) || (code>=97 && code<=102));
    	}
    }
}
