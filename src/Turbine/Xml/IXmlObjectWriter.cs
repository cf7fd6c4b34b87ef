/*
 * Declares a non-generic writer that fills an XML element from an object and suggests an element
 * name for it.
 */
using System.Xml;

using Turbine.IO;

namespace Turbine.Xml
{
  public interface IXmlObjectWriter : IObjectWriter
  {
    string GetPreferredElementName(object instance);
    void Write(ISerializationContext context, XmlElement element, object instance);
  }
}
