namespace Turbine.Bindings
{
    /// <summary>
    /// Represents an interface used to define a binding path parser.
    /// </summary>
    public interface IBindingPathParser
    {
        /// <summary>
        /// Parses a binding path.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>The result.</returns>
        BindingPathParserResult Parse(BindingPathParserContext context);
    }
}
