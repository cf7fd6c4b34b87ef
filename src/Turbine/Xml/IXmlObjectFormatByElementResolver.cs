/*
 * Declares a lookup that chooses the XML object format for a given element.
 */
using System.Xml;

using Turbine.IO;

namespace Turbine.Xml
{
  public interface IXmlObjectFormatByElementResolver
  {
    IXmlObjectFormat GetXmlObjectFormat(XmlElement element);
  }
}
