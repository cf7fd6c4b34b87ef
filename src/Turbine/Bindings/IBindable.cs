namespace Turbine.Bindings
{    
    /// <summary>
    /// Represents an object that is bindable to a target.
    /// </summary>
    public interface IBindable : IBindableBase
    {
        /// <summary>
        /// Gets the current binding of the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The current binding, or null if not any.</returns>
        BindingBase GetBinding(IBindingTarget target);

        /// <summary>
        /// Sets/Updates the current binding of the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="binding">The new binding, can be null.</param>
        void SetBinding(IBindingTarget target, BindingBase binding);
    }
}
