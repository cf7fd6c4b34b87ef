using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Turbine.Unity;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Provides an abstract implementation of the <see cref="ISelectorElement"/> interface.
    /// </summary>
    public abstract class SelectorElement : ISelectorElement
    {
        /// <summary>
        /// Any character that is not a letter, a digit, an underscore or a hyphen is treated as
        /// reserved.
        /// </summary>
        private static Regex cssSanitizer = new Regex(@"[^a-zA-Z0-9_-]");

        public virtual int SpecificityWeight
        {
            get { return 0; }
        }

        public abstract String DisplayText { get; }
        public abstract String CssText { get; }

        public virtual Boolean Match(IList<ISelectorElement> elements, Int32 currentElement, Component current, object context)
        {
            // Post-decrement: element 0 ends the chain with a match; otherwise the previous
            // element, at currentElement - 1, is asked to match the same component.
            return (currentElement--) == 0 || elements[currentElement].Match(elements, currentElement, current, context);
        }

        public override String ToString()
        {
            return DisplayText;
        }

        /// <summary>
        /// Santizes the specified CSS string by escaping characters that are reserved as by the CSS grammar.
        /// </summary>
        /// <returns>The santized string.</returns>
        public static string SanitizeCss(string css)
        {
            // Each reserved character gets a backslash before it, e.g. "a.b" becomes "a\.b".
            return cssSanitizer.Replace(css, (m) => string.Format(@"\{0}", m.Value));
        }
    }
}
