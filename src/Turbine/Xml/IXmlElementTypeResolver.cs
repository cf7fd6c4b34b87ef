/*
 * Declares a lookup that chooses a Type for a given XML element.
 */
using System;
using System.Xml;

namespace Turbine.Xml
{
  public interface IXmlElementTypeResolver
  {
    Type GetXmlObjectType(XmlElement element);
  }
}
