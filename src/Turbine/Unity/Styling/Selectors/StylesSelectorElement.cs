/*
 * A selector element that matches when a component's GameObject has a Styles component listing
 * every one of the element's class names, and then defers to the base class matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
  public class StylesSelectorElement : SelectorElement
  {
    public IList<string> Styles { get; }

    public override string DisplayText
    {
      get
      {
        // For the names a and b this gives .a.b. CssText is the same, except each name is passed
        // through SanitizeCss.
        return $".{String.Join(".", Styles.ToArray())}";
      }
    }

    public override string CssText
    {
      get
      {
        return $".{String.Join(".", Styles.Select(SanitizeCss).ToArray())}";
      }
    }

    public override int SpecificityWeight
    {
      get
      {
        // Each class adds 256, so .a.b weighs 512, against 1 for a type element.
        return Styles.Count * 256;
      }
    }

    public StylesSelectorElement(IList<string> styles)
    {
      Guard.Argument.IsNotNullOrEmpty(styles, nameof(styles));
      Styles = styles;
    }

    public override bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context = null)
    {
      // A context that implements IComponentLookup does the lookup. Otherwise the shared
      // ComponentLookup.Instance is used.
      Styles styles = (context as IComponentLookup ?? ComponentLookup.Instance).GetComponent<Styles>(current.gameObject);
      if (styles == null)
      {
        return false;
      }

      for (int i = 0; i < Styles.Count; i++)
      {
        if (!styles.StyleNames.Contains(Styles[i]))
        {
          return false;
        }
      }

      return base.Match(elements, currentElement, current, context);
    }
  }
}
