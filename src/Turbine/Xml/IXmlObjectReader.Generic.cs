using System.Xml;

using Turbine.IO;

namespace Turbine.Xml
{
  /// <summary>
  /// Provides a mechanism to read an instance of type <typeparamref name="T"/> from an <see cref="XmlElement"/>.
  /// </summary>
  /// <typeparam name="T">
  /// The type of the instance read.
  /// </typeparam>
  public interface IXmlObjectReader<T> : IObjectReader<T>, IXmlObjectReader
  {
    /// <summary>
    /// Hides the untyped Read so typed callers get T without a cast.
    /// </summary>
    new T Read(ISerializationContext context, XmlElement element);
  }
}
