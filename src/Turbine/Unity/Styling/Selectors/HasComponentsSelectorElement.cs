/*
 * A selector element written as a bracketed, comma-separated list of component type full names. It
 * matches only when the current GameObject has a component of every listed type. Components are
 * looked up through the IComponentLookup passed as context, or through ComponentLookup.Instance.
 * After all types are found, matching continues with the base match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Turbine.Unity.Styling.Selectors
{
    public class HasComponentsSelectorElement : SelectorElement
    {
        public HasComponentsSelectorElement(IList<Type> componentTypes)
        {
            Guard.Argument.IsNotNullOrEmpty(componentTypes, nameof(componentTypes));
            ComponentTypes = componentTypes;
        }

        public IList<Type> ComponentTypes { get; }

        #region Object Overrides

        public override string DisplayText
        {
            get
            {
                // The display form uses raw full names, while CssText passes each through
                // SanitizeCss. For example, types A.B and C display as "[A.B,C]".
                return $"[{string.Join(",", ComponentTypes.Select(ct => ct.FullName).ToArray())}]";
            }
        }

        public override string CssText
        {
            get
            {
                return $"[{string.Join(",", ComponentTypes.Select(ct => SelectorElement.SanitizeCss(ct.FullName)).ToArray())}]";
            }
        }


        #endregion

        #region SelectorElement Overrides

        public override int SpecificityWeight
        {
            get
            {
                const int BaseOffset = 256;
                // Each listed type adds 256, so two component types give 2 * 256 = 512.
                return (ComponentTypes.Count * BaseOffset);
            }
        }

        public override bool Match(IList<ISelectorElement> elements, int currentElement, Component current, object context = null)
        {
            // Any context that is not an IComponentLookup, including null, falls back to the
            // shared lookup.
            IComponentLookup lookup = context as IComponentLookup ?? ComponentLookup.Instance;

            // Check if all had components are found
            for (int i = 0; i < ComponentTypes.Count; i++)
            {
                // The first missing type ends the check with false. Current is dereferenced here,
                // so it must not be null.
                if (lookup.GetComponent(current.gameObject, ComponentTypes[i]) == null)
                {
                    return false;
                }
            }

            return base.Match(elements, currentElement, current, context);
        }

        #endregion
    }
}
