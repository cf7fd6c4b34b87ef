namespace Turbine.Unity.Bindings
{
    using Turbine.Bindings;

    /// <summary>
    /// Enumerates different types of binding sources.
    /// </summary>
    public enum BindingSourceType
    {
        /// <summary>
        /// Indicates that the data context will be used as the source of a binding.
        /// </summary>
        DataContext,

        /// <summary>
        /// Indicates that a source object will be used as the source of a binding.
        /// </summary>
        UnityObject,

        /// <summary>
        /// Indicates that a Unity component will be used as the source of a binding.
        /// </summary>
        UnityComponent,

        /// <summary>
        /// Indicates that a relative value will be used as the source of a binding.
        /// </summary>
        RelativeSource,

        /// <summary>
        /// Indicates that a service will be used as the source of a binding.
        /// </summary>
        Service
    }
}
