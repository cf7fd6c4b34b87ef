/*
 * Turns values into strings for string targets. A non-empty format string goes through
 * String.Format with the value as {0} in the current culture; otherwise the value's ToString is
 * used, and null stays null.
 */
using System;

namespace Turbine.Bindings
{
    public class DefaultBindingStringFormatter : IBindingStringFormatter
    {
        public static IBindingStringFormatter Instance = new DefaultBindingStringFormatter();

        /// <summary>
        /// The constructor is protected, so the shared Instance or a subclass is used.
        /// </summary>
        protected DefaultBindingStringFormatter()
        {
        }

        public virtual string Format(BindingBase binding, string formatString, object value)
        {
            if (!String.IsNullOrEmpty(formatString))
                return String.Format(formatString, value);

            if (value == null)
                return null;

            return value.ToString();
        }
    }
}
