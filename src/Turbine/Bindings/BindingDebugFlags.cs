using System;

namespace Turbine.Bindings
{
    /// <summary>
    /// The debug flags to use with logging.
    /// </summary>
    [Flags]
    public enum BindingDebugFlags
    {
        /// <summary>
        /// No event will be logged.
        /// </summary>
        None = 0,

        /// <summary>
        /// Logs the old and new value when the value changes.
        /// </summary>
        TraceValueChanges = 1,

        /// <summary>
        /// Logs any exception that occured while trying to get the value.
        /// </summary>
        TraceValueExceptions = 2,

        /// <summary>
        /// Logs any exception that occured while trying to set the value.
        /// </summary>
        TraceSetValueExceptions = 4,

        /// <summary>
        /// Logs the old and new source when the source changes.
        /// </summary>
        TraceSourceChanges = 8,

        /// <summary>
        /// Logs any exception that occured while trying to set the value to a target.
        /// </summary>
        TraceSetTargetExceptions = 16,

        /// <summary>
        /// Uses the default debug flags for this binding instance.
        /// </summary>
        Default = Int32.MaxValue
    }
}
