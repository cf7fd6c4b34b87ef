using System;
using System.Linq;

namespace Turbine.Testing.Exceptions
{
    /// <summary>
    /// Formats values for assertion messages.
    /// </summary>
    public static class ArgumentFormatter
    {
        /// <summary>
        /// A type is written with its namespace and its generic arguments in C# form, for example
        /// "System.Collections.Generic.List&lt;System.Int32&gt;".
        /// </summary>
        public static string Format(Type type)
        {
            if (type == null)
            {
                return "(null)";
            }

            if (!type.IsGenericType)
            {
                return type.FullName ?? type.Name;
            }

            var definition = type.GetGenericTypeDefinition();
            var name = definition.FullName ?? definition.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }

            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(Format)) + ">";
        }
    }
}
