using System;
using System.Globalization;
using Turbine.Reflection;

namespace Turbine.Bindings
{
    /// <summary>
    /// Represents a binding system.
    /// </summary>
    public interface IBindingSystem
    {
        /// <summary>
        /// Gets the debugger.
        /// </summary>
        IBindingDebugger Debugger
        {
            get;
        }

        /// <summary>
        /// Gets the binding path parser.
        /// </summary>
        IBindingPathParser PathParser
        {
            get;
        }

        /// <summary>
        /// Gets the string formatter.
        /// </summary>
        IBindingStringFormatter StringFormatter
        {
            get;
        }

        /// <summary>
        /// Gets the accessor provider.
        /// </summary>
        IAccessorProvider AccessorProvider
        {
            get;
        }

        /// <summary>
        /// Gets the provider for the default binding converter CultureInfo.
        /// </summary>
        Func<CultureInfo> DefaultConverterCultureInfoProvider
        {
            // This member is a provider, not a fixed value, so the culture is obtained at the time
            // of each use.
            get;
        }

        /// <summary>
        /// Gets the profiler.
        /// </summary>
        Turbine.Diagnostics.IProfiler Profiler
        {
            get;
        }
    }
}
