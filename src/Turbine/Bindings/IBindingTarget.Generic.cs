namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an object that describes a binding target.
    /// </summary>
    public interface IBindingTarget<T> : IBindingTarget
    {
        /// <summary>
        /// Gets the value of the target.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <returns>The value.</returns>
        new T GetValue(object target);

        /// <summary>
        /// Sets the value of the target.
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="value">The value.</param>
        void SetValue(object target, T value);
    }
}
