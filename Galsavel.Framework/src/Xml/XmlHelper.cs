/*
 * Extension that adds a name attribute to an XElement only when the name is neither null nor
 * empty.
 */
using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
    public static class XmlHelper
    {
        public static void AddNameTo(this XElement ele, string name)
        {
            if (!string.IsNullOrEmpty(name))
                ele.Add(new XAttribute("name", name));
        }
    }
}
