using Turbine.IO;

namespace Turbine.Xml
{
  /// <summary>
  /// Typed XML format; also usable wherever the untyped <see cref="IXmlObjectFormat"/> is asked for.
  /// </summary>
  /// <typeparam name="T">
  /// The type of the instance read and written.
  /// </typeparam>
  public interface IXmlObjectFormat<T> : IObjectFormat<T>, IXmlObjectFormat, IXmlObjectReader<T>, IXmlObjectWriter<T>
  {
  }
}
