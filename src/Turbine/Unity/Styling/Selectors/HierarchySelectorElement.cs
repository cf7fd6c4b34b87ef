/*
 * Abstract base for the hierarchy combinator elements; it adds nothing to SelectorElement.
 */
namespace Turbine.Unity.Styling.Selectors
{
    public abstract class HierarchySelectorElement : SelectorElement
    {
        protected HierarchySelectorElement()
        {

        }

    }
}
