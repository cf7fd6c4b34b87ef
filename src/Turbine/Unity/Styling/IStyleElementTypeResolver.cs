/*
 * Maps an element name written in a style sheet to a Type.
 */
using System;

namespace Turbine.Unity.Styling
{
  public interface IStyleElementTypeResolver
  {
    Type ResolveElementType(string elementName);
  }
}
