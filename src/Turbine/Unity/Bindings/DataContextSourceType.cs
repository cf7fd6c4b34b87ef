namespace Turbine.Unity.Bindings
{
    /// <summary>
    /// Enumerates types of data context sources.
    /// </summary>
    public enum DataContextSourceType
    {
        /// <summary>
        /// A data context consisting of the closest available <see cref="UnityEngine.Component"/>.
        /// </summary>
        UnityComponent,

        /// <summary>
        /// A data context consisting of the closest available service.
        /// </summary>
        Service,

        /// <summary>
        /// A data context consisting of the same data context as its parent container.
        /// </summary>
        Inherited
    }
}
