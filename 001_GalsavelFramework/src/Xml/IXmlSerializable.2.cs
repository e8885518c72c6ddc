using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
  public interface IXmlSerializable<T>
  {
    XElement ToXml(string name = null);
    T FromXml(XElement xml);
  }
}
