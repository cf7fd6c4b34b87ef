/*
 * Moves matching from the current object to its direct parent and hands the remaining selector
 * elements to the base matcher. It keeps no state, so one shared instance serves every selector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
    public class ChildSelectorElement : HierarchySelectorElement
    {
        private ChildSelectorElement()
        {
        }

        #region Object Overrides

        public override string DisplayText
        {
            get { return ">"; }
        }

        public override string CssText
        {
            get { return DisplayText; }
        }

        #endregion

        /// <summary>
        /// Matches the remaining elements against the direct parent only. The parent is null at a
        /// root.
        /// </summary>
        public override bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context)
        {
            // The parent Transform is itself a Component, so it can stand in as the new current
            // object.
            Transform parent = current.gameObject.transform.parent;
            // The null test runs first, so a root object fails instead of reaching the base
            // matcher.
            return parent != null && base.Match(elements, currentElement, parent, context);
        }

        /// <summary>
        /// The private constructor makes this the only instance.
        /// </summary>
        public static readonly ISelectorElement Instance = new ChildSelectorElement();
    }
}
