using Turbine.IO;

namespace Turbine.Xml
{
  /// <summary>
  /// A format that reads and writes objects as XML elements.
  /// </summary>
  public interface IXmlObjectFormat : IObjectFormat, IXmlObjectReader, IXmlObjectWriter
  {
  }
}
