/*
 * The descendant combinator, written as a single space. It matches when some strict ancestor of
 * the current component satisfies the base match. It has no state, so one shared Instance serves
 * every selector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
    public class DescendantSelectorElement : HierarchySelectorElement
    {
        private DescendantSelectorElement()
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
            do
            {
                // The walk starts at the parent, so the starting object itself never counts. Each
                // failed base match climbs one more level, and passing the root, or a null start,
                // returns false.
                current = current?.gameObject.transform.parent;

                if (current == null)
                {
                    return false;
                }
            }
            while (!base.Match(elements, currentElement, current, context));

            return true;
        }

        public static readonly ISelectorElement Instance = new DescendantSelectorElement();
    }
}
