using System.Xml;

using Turbine.IO;

namespace Turbine.Xml
{
  /// <summary>
  /// Provides a mechanism to write an instance of type <typeparamref name="T"/> to an <see cref="XmlElement"/>.
  /// </summary>
  /// <typeparam name="T">
  /// The type of the instance written.
  /// </typeparam>
  public interface IXmlObjectWriter<T> : IObjectWriter<T>, IXmlObjectWriter
  {
    /// <summary>
    /// Typed overload beside the untyped Write, taking T without a cast.
    /// </summary>
    void Write(ISerializationContext context, XmlElement element, T instance);
  }
}
