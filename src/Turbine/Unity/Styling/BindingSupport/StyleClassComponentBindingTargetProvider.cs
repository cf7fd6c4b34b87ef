/*
 * Supplies binding targets that toggle a style class, for property names beginning with the css.
 * prefix on the Styles component type. Targets are created once per class name and cached. Each
 * target accepts any Component and looks up Styles on that component's GameObject, so it also
 * works through a sibling component, unlike the accessor version, which needs the Styles instance
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace Turbine.Unity.Styling.BindingSupport
{
  public class StyleClassComponentBindingTargetProvider : IComponentBindingTargetProvider
  {
    /// <summary>
    /// Cache of targets keyed by class name, shared by every caller of this provider.
    /// </summary>
    private IDictionary<string, IBindingTarget> bindingTargets = new Dictionary<string, IBindingTarget>();

    public IBindingTarget GetBindingTarget(Type componentType, string propertyName)
    {
      if (componentType != typeof(Styles) || !propertyName.StartsWith(StyleConstants.CssStylePropertyPrefix))
      {
        return null;
      }

      string styleName = propertyName.Substring(StyleConstants.CssStylePropertyPrefix.Length);

      IBindingTarget result;
      if (bindingTargets.TryGetValue(styleName, out result))
      {
        return result;
      }

      result = new CssStylePropertyBindingTarget(styleName);
      bindingTargets.Add(styleName, result);
      return result;
    }

    public IEnumerable<IBindingTarget> GetBindingTargets(Type componentType)
    {
      // Returns nothing, so these targets can only be reached by name through GetBindingTarget.
      return Enumerable.Empty<IBindingTarget>();
    }

    private class CssStylePropertyBindingTarget : IBindingTarget
    {
      public string ClassName { get; }

      public CssStylePropertyBindingTarget(string className)
      {
        Guard.Argument.IsNotNullOrEmpty(className, nameof(className));
        ClassName = className;
      }

      public Type TargetType
      {
        get
        {
          return typeof(bool);
        }
      }

      public IChangeToken CreateChangeToken(object target)
      {
        return ChangeToken.Never;
      }

      private Styles GetStylesComponent(object target)
      {
        Component targetComponent = target as Component;
        // A null target, or one that is not a Component, gives null here. That makes GetValue
        // return false and leads SetValue into its null check.
        return targetComponent?.gameObject.GetComponent<Styles>();
      }

      public object GetValue(object target)
      {
        Styles styles = GetStylesComponent(target);
        return styles != null && styles.StyleNames.Contains(ClassName);
      }

      public void SetValue(object target, object value)
      {
        Styles styles = GetStylesComponent(target);
        Guard.State.IsNotNull(styles, "Failed to convert target object to Styles component.");

        // Undefined or null clears the class. Anything Convert.ToBoolean reads as true adds the
        // class once, and the loop removes every duplicate.
        bool hasClass = value != Value.Undefined && Convert.ToBoolean(value);
        if (hasClass)
        {
          if (!styles.StyleNames.Contains(ClassName))
          {
            styles.StyleNames.Add(ClassName);
          }
        }
        else
        {
          while (styles.StyleNames.Contains(ClassName))
          {
            styles.StyleNames.Remove(ClassName);
          }
        }
      }
    }
  }
}
