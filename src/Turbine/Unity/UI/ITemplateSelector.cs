namespace Turbine.Unity.UI
{
    using UnityEngine;

    /// <summary>
    /// Interface for a type that selects item templates for a repeater.
    /// </summary>
    public interface ITemplateSelector
    {
        /// <summary>
        /// Selects the <see cref="GameObject"/> template to use for the specified <paramref name="item"/>, within the specified <paramref name="container"/>.
        /// </summary>
        /// <param name="item">The data context of the item to select a template for.</param>
        /// <param name="container">The configured container for the template item.</param>
        GameObject SelectTemplate(object item, object container);
    }
}
