namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an interface used to define string formatting providers.
    /// </summary>
    public interface IBindingStringFormatter
    {
        /// <summary>
        /// Formats a string using the specified arguments.
        /// </summary>
        /// <param name="binding">The associated binding.</param>
        /// <param name="formatString">The format string.</param>
        /// <param name="value">The value.</param>
        /// <returns>The resulting string.</returns>
        string Format(BindingBase binding, string formatString, object value);
    }
}
