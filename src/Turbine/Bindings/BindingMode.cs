namespace Turbine.Bindings
{
    /// <summary>
    /// Specifies the mode for a binding.
    /// </summary>
    public enum BindingMode
    {
        /// <summary>
        /// Uses the default mode.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Update source and the value whenever the target or the source changes.
        /// </summary>
        TwoWay = 1,

        /// <summary>
        /// Update the value whenever the source changes.
        /// </summary>
        OneWay = 2,

        /// <summary>
        /// Update the value after the first update.
        /// </summary>
        OneTime = 3,

        /// <summary>
        /// Update the source whenever the value changes.
        /// </summary>
        OneWayToSource = 4,
    }
}
