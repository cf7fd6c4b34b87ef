/*
 * One selector step: a specificity weight, display and CSS text, and a match against the element
 * list at a given index.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface ISelectorElement
  {
    int SpecificityWeight { get; }
    string DisplayText { get; }
    string CssText { get; }
    bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context = null);
  }
}
