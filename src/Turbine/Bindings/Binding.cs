/*
 * Builds a ready-to-use binding from a source object and a path string, using the current binding
 * system's path parser. When the path is empty, a single source-value binding serves as both root
 * and leaf. Otherwise the parser returns a chain of bindings: mode, converter and formatting
 * settings go on the leaf (the binding returned), and the source is attached to the root.
 */
using System;
using System.Globalization;

namespace Turbine.Bindings
{
    public class Binding
    {
        public static BindingBase Create(
            object source,
            string path,
            BindingMode mode = BindingMode.OneWay,
            IValueConverter converter = null,
            CultureInfo converterCulture = null,
            object converterParameter = null,
            TimeSpan? delayToSource = null,
            TimeSpan? delayFromSource = null,
            object fallbackValue = null,
            object targetNullValue = null,
            string stringFormat = null
            )
        {
            var bindingSystem = BindingSystem.Current;
            // Create cannot run without a binding system, so a null Locator result fails here
            // before any binding is built.
            Guard.State.IsNotNull(bindingSystem, "bindingSystem", "No binding system is available.");

            BindingBase binding;
            BindingBase rootBinding;

            // If the path is empty, we will bind directly to the source.
            if (String.IsNullOrEmpty(path))
            {
                binding = new SourceValueBinding();
                rootBinding = binding;
            }
            else
            {
                var pathParser = bindingSystem.PathParser;
                Guard.State.IsNotNull(pathParser, "pathParser", "No binding path parser is available.");

                var context = new BindingPathParserContext(path);
                var result = pathParser.Parse(context);
                // The exception records where parsing stopped (context.CurrentPosition), so the
                // message points at the first character no sub-parser accepted.
                if (!result.Success)
                    throw new BindingPathParseException(context.Path, context.CurrentPosition);

                binding = result.Binding;
                rootBinding = result.RootBinding;
            }

            // Set general binding properties.
            var dataBinding = binding as DataBinding;
            if (dataBinding != null)
            {
                dataBinding.Mode = mode;
                dataBinding.ConverterCulture = converterCulture;
                dataBinding.ConverterParameter = converterParameter;

                var singleSourceBinding = dataBinding as SingleSourceDataBinding;
                if (singleSourceBinding != null)
                {
                    singleSourceBinding.Converter = converter;
                }
            }

            // Make the root binding relative to the source.
            var sourceRootBinding = rootBinding as SingleSourceDataBinding;
            if (sourceRootBinding != null)
            {
                var sourceBinding = source as BindingBase;
                if (sourceBinding != null)
                {
                    sourceRootBinding.SetBinding(SingleSourceDataBinding.SourceProperty, sourceBinding);
                }
                else
                {
                    sourceRootBinding.Source = source;
                }
            }

            binding.FallbackValue = fallbackValue;
            binding.TargetNullValue = targetNullValue;
            binding.StringFormat = stringFormat;

            // Delays are assigned only when supplied, so an omitted delay leaves the binding's
            // existing value in place.
            if (delayFromSource != null)
                binding.DelayFromSource = delayFromSource.Value;

            if (delayToSource != null)
                binding.DelayToSource = delayToSource.Value;

            return binding;
        }
    }
}
