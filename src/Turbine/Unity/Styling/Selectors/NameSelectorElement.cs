/*
 * Matches objects whose name equals a fixed string, then lets the base class test the rest of the
 * selector. It writes itself as "#" plus the name: DisplayText shows the raw name and CssText
 * passes it through SanitizeCss.
 */
using System;
using System.Collections.Generic;
using static Turbine.Guard;
using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
    public class NameSelectorElement : SelectorElement
    {
        public NameSelectorElement(string name)
        {
            // Null or empty names are rejected, so a bare "#" is never produced.
            Argument.IsNotNullOrEmpty(name, nameof(name));
            Name = name;
        }

        public string Name { get; }

        #region Object Overrides

        public override string DisplayText
        {
            get
            {
                return $"#{Name}";
            }
        }

        public override string CssText
        {
            get
            {
                // Only the CSS form is sanitized; DisplayText keeps the name unchanged.
                return $"#{SelectorElement.SanitizeCss(Name)}";
            }
        }

        #endregion

        #region StyleElementSelector Overrides

        /// <summary>
        /// 65536 is set well above component-based weights so that a name outranks them.
        /// </summary>
        public override int SpecificityWeight
        {
            get
            {
                return 65536;
            }
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive against the object's name.
        /// </summary>
        public override bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context)
        {
            // The && short-circuits, so the rest of the selector is tested only after the name
            // matches.
            return current.gameObject.name.Equals(Name) && base.Match(elements, currentElement, current, context);
        }

        #endregion
    }
}
