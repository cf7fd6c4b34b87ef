/*
 * A combinator rendered as a space that matches if the base match succeeds on the current
 * component or on any ancestor. It tests the component itself first, then each parent transform up
 * to the root. One shared Instance serves every selector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
    public class SelfOrDescendantSelectorElement : HierarchySelectorElement
    {
        private SelfOrDescendantSelectorElement()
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
            // A null start returns false without trying. Unlike DescendantSelectorElement, the
            // starting object is tested before climbing.
            while (current != null)
            {
                if (base.Match(elements, currentElement, current, context))
                {
                    return true;
                }

                current = current.gameObject.transform.parent;
            }

            return false;
        }

        public static readonly ISelectorElement Instance = new SelfOrDescendantSelectorElement();
    }
}
