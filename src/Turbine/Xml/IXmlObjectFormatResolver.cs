/*
 * Declares a lookup that chooses the XML object format for a given source Type.
 */
using System;

using Turbine.IO;

namespace Turbine.Xml
{
  public interface IXmlObjectFormatResolver
  {
    IXmlObjectFormat GetXmlObjectFormat(Type sourceType);
  }
}
