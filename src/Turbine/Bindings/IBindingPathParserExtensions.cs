/*
 * Runs a parser once over a whole path string by wrapping the string in a new context, so parsing
 * starts from the context's initial position.
 */
namespace Turbine.Bindings
{
    public static class IBindingPathParserExtensions
    {
        public static BindingPathParserResult Parse(this IBindingPathParser bindingPathParser, string path)
        {
            Guard.Argument.IsNotNull(bindingPathParser, nameof(bindingPathParser));
            BindingPathParserContext context = new BindingPathParserContext(path);
            return bindingPathParser.Parse(context);
        }
    }
}
