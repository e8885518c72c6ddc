using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
    public interface IXmlSerializable<T>
    {
        T FromXml( XElement elem );
        XElement ToXml( T target );
    }
}
