using System.Collections.Generic;
using System.Linq;
using Turbine.Collections;
using Turbine;
using UnityEngine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Provides an <see cref="ISelector"/> implementation using an list of <see cref="ISelectorElement"/> instances.
    /// </summary>
    public class Selector : ISelector
    {
        /// <summary>
        /// Gets the collection of selector elements.
        /// </summary>
        public IList<ISelectorElement> Elements { get; private set; }

        /// <summary>
        /// Gets the specificity.
        /// </summary>
        public int Specificity { get; private set; }

        public Selector(IList<ISelectorElement> elements)
        {
            // An empty list is rejected because IsMatch starts from the last element.
            Guard.Argument.IsNotNullOrEmpty(elements, "elements");
            this.Elements = elements.ToReadOnlyList();
            // Specificity is the sum of the element weights, e.g. elements weighing 1, 10 and 0
            // give 11.
            this.Specificity = this.Elements.Sum(e => e.SpecificityWeight);
        }

        public bool IsMatch(Component component, object context = null)
        {
            // Matching starts at the last element, which tests the component; each element then
            // passes control to the one before it.
            return Elements[Elements.Count - 1].Match(this.Elements, this.Elements.Count - 1, component, context);
        }
    }
}
