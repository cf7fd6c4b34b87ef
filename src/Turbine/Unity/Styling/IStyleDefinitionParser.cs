/*
 * Converts a property's text to a typed value for a target type, and converts a value back to
 * text.
 */
using System;

namespace Turbine.Unity.Styling
{
  public interface IStyleDefinitionParser
  {
    object ParseDefinition(Type type, string propertyName, string value);
    string ToString(Type type, string propertyName, object value);
  }
}
