/*
 * Holds the process-wide binding services: accessor provider, path parser, string formatter,
 * debugger, culture provider and profiler. Current calls the replaceable Locator delegate on each
 * access; by default it returns the reflection-based instance, which has no debugger, so the
 * debugger hooks are skipped.
 */
using System;
using System.Globalization;
using Turbine.Diagnostics;
using Turbine.Reflection;

namespace Turbine.Bindings
{
    public class BindingSystem : IBindingSystem
    {
        /// <summary>
        /// Built with the default path parser and no debugger, so `?.Debugger?.` calls do nothing
        /// under this system.
        /// </summary>
        public static readonly IBindingSystem Reflection = new BindingSystem(ReflectionAccessorProvider.Instance, pathParser: BindingPathParser.Default);

        public static Func<IBindingSystem> DefaultLocator { get; } = () => Reflection;

        public static Func<IBindingSystem> Locator { get; set; } = DefaultLocator;

        /// <summary>
        /// Calls Locator on every access; setting Locator to null makes Current null, and
        /// Binding.Create then fails its guard.
        /// </summary>
        public static IBindingSystem Current => Locator?.Invoke();

        public IBindingDebugger Debugger { get; }

        public IBindingPathParser PathParser { get; }

        public IBindingStringFormatter StringFormatter { get; }

        public IAccessorProvider AccessorProvider { get; }

        public Func<CultureInfo> DefaultConverterCultureInfoProvider { get; }

        public IProfiler Profiler { get; }

        public BindingSystem(
            IAccessorProvider accessorProvider,
            IBindingPathParser pathParser = null,
            IBindingStringFormatter stringFormatter = null,
            IBindingDebugger debugger = null,
            Func<CultureInfo> defaultConverterCultureInfoProvider = null,
            IProfiler profiler = null
            )
        {
            Guard.Argument.IsNotNull(accessorProvider, "accessorProvider");

            AccessorProvider = accessorProvider;
            // The path parser may be null, in which case Binding.Create accepts only empty paths.
            PathParser = pathParser;
            // The string formatter is never null afterwards, because BindingsCollection calls it
            // directly for string targets.
            StringFormatter = stringFormatter ?? Bindings.DefaultBindingStringFormatter.Instance;
            Debugger = debugger;
            // Converter culture defaults to CurrentUICulture; pass DefaultCultureInfoProvider to
            // use CurrentCulture instead.
            DefaultConverterCultureInfoProvider = defaultConverterCultureInfoProvider ?? DefaultUICultureInfoProvider;
            Profiler = profiler;
        }

        public static CultureInfo DefaultCultureInfoProvider()
        {
            return CultureInfo.CurrentCulture;
        }

        public static CultureInfo DefaultUICultureInfoProvider()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
