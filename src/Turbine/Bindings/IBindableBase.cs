namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an object that declares at least one binding.
    /// </summary>
    public interface IBindableBase
    {
        /// <summary>
        /// Updates all bindings of the current instance.
        /// Should be called on a periodic basis (ex: game loop).
        /// </summary>
        /// <param name="context">The context.</param>
        void UpdateBindings(UpdateBindingsContext context);
    }
}
