/*
 * Declares a non-generic reader that builds an object from an XML element, given a serialization
 * context.
 */
using System.Xml;

using Turbine.IO;

namespace Turbine.Xml
{
  public interface IXmlObjectReader : IObjectReader
  {
    object Read(ISerializationContext context, XmlElement element);
  }
}
