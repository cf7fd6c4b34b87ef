namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an object that is bindable to a target, named by a string.
    /// </summary>
    public interface IBindableByName : IBindableBase
    {
        /// <summary>
        /// Gets the current binding of the specified target.
        /// </summary>
        /// <param name="targetName">The target name.</param>
        /// <returns>The current binding, or null if not any.</returns>
        BindingBase GetBinding(string targetName);

        /// <summary>
        /// Sets/Updates the current binding of the specified target.
        /// </summary>
        /// <param name="targetName">he target name.</param>
        /// <param name="binding">The new binding, can be null.</param>
        void SetBinding(string targetName, BindingBase binding);
    }
}
