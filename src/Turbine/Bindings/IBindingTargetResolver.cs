namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an interface that defines an object that is able to resolve target.
    /// </summary>
    public interface IBindingTargetResolver
    {
        /// <summary>
        /// Resolves a target.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="target">The target query.</param>
        /// <returns>The resolved target, or null if not found.</returns>
        IBindingTarget Resolve(IBindable source, string target);
    }
}
