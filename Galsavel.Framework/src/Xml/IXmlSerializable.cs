/*
 * Declares writing a given T target as an XElement.
 */
using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
    public partial interface IXmlSerializable<T>
    {
        XElement ToXml( T target );
    }
}
