/*
 * A selector element that matches components whose runtime type has the same full name as its
 * Type, and then defers to base class matching.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
  public class TypeSelectorElement : SelectorElement
  {
    public Type Type { get; }

    public override string DisplayText
    {
      get
      {
        return Type.FullName;
      }
    }

    public override string CssText
    {
      get
      {
        return SanitizeCss(Type.FullName);
      }
    }

    public override int SpecificityWeight
    {
      get
      {
        return 1;
      }
    }

    public TypeSelectorElement(Type type)
    {
      Guard.Argument.IsNotNull(type, nameof(type));
      Type = type;
    }

    public override bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context = null)
    {
      // Because full names are compared, a subclass of Type does not match; only the exact type
      // passes.
      return String.Equals(current.GetType().FullName, Type.FullName) && base.Match(elements, currentElement, current, context);
    }
  }
}
