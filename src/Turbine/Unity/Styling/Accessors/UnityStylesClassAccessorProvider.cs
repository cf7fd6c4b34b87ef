/*
 * Provides boolean accessors for style class membership on Styles components. A property named
 * with the css. prefix and looked up on the Styles type yields an accessor for the rest of the
 * name. Reading tells whether StyleNames contains that name, and writing adds or removes it.
 * Accessors are cached per class name for the provider's lifetime, every other type or name gets
 * null, and no properties are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Turbine.ComponentModel;
using Turbine.Reflection;

namespace Turbine.Unity.Styling.Accessors
{
  public class UnityStylesClassAccessorProvider : IAccessorProvider
  {
    /// <summary>
    /// Cache keyed by class name without the prefix, filled lazily by GetPropertyAccessorByType.
    /// </summary>
    private IDictionary<string, IPropertyAccessor> propertyAccessors = new Dictionary<string, IPropertyAccessor>();

    public IElementAccessor GetElementAccessor(object instance)
    {
      return null;
    }

    public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
    {
      if (instance == null)
      {
        return null;
      }

      return GetPropertyAccessorByType(instance.GetType(), propertyName, flags);
    }

    public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
    {
      // The binding flags are not consulted; only the exact Styles type and the prefix matter.
      if (instanceType != typeof(Styles) || !propertyName.StartsWith(StyleConstants.CssStylePropertyPrefix))
      {
        return null;
      }

      // For example, css.selected yields the class name selected.
      string styleName = propertyName.Substring(StyleConstants.CssStylePropertyPrefix.Length);

      IPropertyAccessor result;
      if (propertyAccessors.TryGetValue(styleName, out result))
      {
        return result;
      }

      result = new CssStylePropertyAccessor(styleName);
      propertyAccessors.Add(styleName, result);
      return result;
    }

    public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
    {
      return Enumerable.Empty<PropertyDescription>();
    }

    public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
    {
      return Enumerable.Empty<PropertyDescription>();
    }

    private class CssStylePropertyAccessor : IPropertyAccessor
    {
      public string ClassName { get; }

      public CssStylePropertyAccessor(string className)
      {
        Guard.Argument.IsNotNullOrEmpty(className, nameof(className));
        ClassName = className;
      }

      public bool CanGetValue(object source)
      {
        return source is Styles;
      }

      public bool CanSetValue(object source)
      {
        return source is Styles;
      }

      public IEnumerable<Attribute> GetAttributes(object source)
      {
        return Enumerable.Empty<Attribute>();
      }

      public Type GetValueType(object source)
      {
        return typeof(bool);
      }

      public object GetValue(object source)
      {
        Styles styles = source as Styles;
        return styles != null && styles.StyleNames.Contains(ClassName);
      }

      public void SetValue(object source, object value)
      {
        Styles styles = source as Styles;
        Guard.State.IsNotNull(styles, "Failed to convert target object to Styles component.");

        // Undefined and null both mean absent, because Convert.ToBoolean returns false for null.
        // Strings are parsed, so "True" adds the class.
        bool hasClass = value != Value.Undefined && Convert.ToBoolean(value);
        if (hasClass)
        {
          // The Contains check keeps a class from being added twice.
          if (!styles.StyleNames.Contains(ClassName))
          {
            styles.StyleNames.Add(ClassName);
          }
        }
        else
        {
          // Repeating until the name is absent also removes duplicate entries.
          while (styles.StyleNames.Contains(ClassName))
          {
            styles.StyleNames.Remove(ClassName);
          }
        }
      }

      public IChangeToken CreateChangeToken(object source)
      {
        return ChangeToken.Never;
      }
    }
  }
}
