using System;
using System.ComponentModel;
using Turbine.Logging;
using Turbine.Reflection;
using Turbine.Unity.TypeConverters;
using UnityEngine;
using Turbine;

namespace Turbine.Unity.Styling
{
    /// <summary>
    /// Implements an <see cref="IStyleDefinitionParser"/> using the <see cref="System.ComponentModel.TypeConverter"/> mechanism.
    /// </summary>
    public class StyleDefinitionParser : IStyleDefinitionParser
    {
        /// <summary>
        /// Gets the default shared instance that does not ignore errors.
        /// </summary>
        public static readonly IStyleDefinitionParser Default = new StyleDefinitionParser(false);

        /// <summary>
        /// Gets a default shared instance that ignores errors.
        /// </summary>
        public static readonly IStyleDefinitionParser IgnoreParseErrors = new StyleDefinitionParser(true);

        /// <summary>
        /// The logger.
        /// </summary>
        protected Turbine.Logging.ILogger Logger { get; private set; } = LogManager.Current.GetLogger<IStyleDefinitionParser>();

        /// <summary>
        /// Whether to ignore errors while parsing and while converting to strings.
        /// </summary>
        private bool ignoreParseErrors, ignoreToStringErrors;

        /// <summary>
        /// Initializes the style definition parser.
        /// </summary>
        public StyleDefinitionParser(bool ignoreParseErrors = false)
        {
            this.ignoreParseErrors = ignoreParseErrors;
        }

        public object ParseDefinition(Type type, string propertyName, string value)
        {
            // Find the property accessor, and from there find the property type
            var propertyAccessor = StyleSystem.Current.AccessorProvider.GetPropertyAccessorByType(type, propertyName);
            if (propertyAccessor == null)
            {
                Logger.Error("Unrecognized component property \"{0}\" for type \"{1}\".", propertyName, type);
                return Value.Undefined;
            }

            try
            {
                // Determine if the value type is an asset reference
                var propertyType = propertyAccessor.GetValueType(null);
                // Properties of UnityEngine.Object subtypes are written as asset references, and
                // their type is set below so that resolving loads the right kind of asset.
                var converter = propertyType.IsSubclassOf(typeof(UnityEngine.Object)) ? AssetReferenceTypeConverter.Instance : UnityTypeConverters.GetConverter(propertyType);
                var obj = converter.ConvertFromString(value);
                if (obj is AssetReference)
                    ((AssetReference)obj).AssetType = propertyType;

                return obj;
            }
            catch
            {
                // Without ignoreParseErrors the exception reaches the caller, for example through
                // RawValue's setter.
                if (!ignoreParseErrors) throw;
                return Value.Undefined;
            }
        }

        public string ToString(Type type, string propertyName, object value)
        {
            var propertyAccessor = StyleSystem.Current.AccessorProvider.GetPropertyAccessorByType(type, propertyName);
            if (propertyAccessor == null)
            {
                Logger.Error("Unrecognized component property \"{0}\" for type \"{1}\".", propertyName, type);
                // An empty string is returned for a null value.
                return value?.ToString() ?? "";
            }


            try
            {
                var propertyType = propertyAccessor.GetValueType(null);
                var converter = propertyType.IsSubclassOf(typeof(UnityEngine.Object)) ? AssetReferenceTypeConverter.Instance : UnityTypeConverters.GetConverter(propertyType);
                return converter.ConvertToString(value);
            }
            catch
            {
                // ignoreToStringErrors is never set in the shown code, so conversion failures here
                // always propagate.
                if (!ignoreToStringErrors) throw;
                return "";
            }
        }
    }
}
