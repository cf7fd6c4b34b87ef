using System;
using Turbine.ComponentModel;

namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an object that describes a binding target.
    /// </summary>
    public interface IBindingTarget
    {
        /// <summary>
        /// Gets the type of the target.
        /// </summary>
        Type TargetType
        {
            // This is the type that values passed to SetValue are expected to match.
            get;
        }


        /// <summary>
        /// Gets the value of the target.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <returns>The value.</returns>
        object GetValue(object target);

        /// <summary>
        /// Sets the value of the target.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="value">The value.</param>
        void SetValue(object target, object value);


        /// <summary>
        /// Creates the change token associated to the specified target object.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The change token.</returns>
        IChangeToken CreateChangeToken(object target);
    }
}
