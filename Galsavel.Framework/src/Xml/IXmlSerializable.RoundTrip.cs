/*
 * Declares converting an implementor to an optionally named XElement and back.
 */
using System.Xml.Linq;

namespace Galsavel.Framework.Xml
{
  public partial interface IXmlSerializable<T>
  {
    XElement ToXml(string name = null);
    T FromXml(XElement xml);
  }
}
