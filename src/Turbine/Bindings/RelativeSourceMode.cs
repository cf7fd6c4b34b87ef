namespace Turbine.Bindings
{
    /// <summary>
    /// Specifies the mode for relative sources.
    /// </summary>
    public enum RelativeSourceMode
    {
        /// <summary>
        /// Finds the specified ancestor object in the object graph.
        /// </summary>
        FindAncestor = 0,

        /// <summary>
        /// Finds the binding source that is one item before the current binding source.
        /// </summary>
        PreviousData = 1,

        /// <summary>
        /// References the current binding source to which the binding engine is about to apply its logic.
        /// </summary>
        Self = 2,

        /// <summary>
        /// Finds the TemplatedParent in the object graph.
        /// </summary>
        TemplatedParent = 3,
    }
}
