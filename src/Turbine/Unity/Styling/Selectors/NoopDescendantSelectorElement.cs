/*
 * A combinator that renders as a space, like the descendant element, but never moves in the
 * hierarchy. Match defers straight to the base match with the same component. One shared Instance
 * serves every selector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
    public class NoopDescendantSelectorElement : HierarchySelectorElement
    {
        private NoopDescendantSelectorElement()
        {
        }

        #region Object Overrides

        public override string DisplayText
        {
            get { return " "; }
        }

        public override string CssText
        {
            get { return DisplayText; }
        }

        #endregion

        public override bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context)
        {
            return base.Match(elements, currentElement, current, context);
        }

        public static readonly ISelectorElement Instance = new NoopDescendantSelectorElement();
    }
}
