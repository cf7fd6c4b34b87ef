/*
 * Parses one property-name step of a binding path, optionally preceded by a dot, into a
 * PropertyBinding.
 */
using System.Text.RegularExpressions;

namespace Turbine.Bindings
{
    public class PropertyBindingPathParser : IBindingPathParser
    {
        public static readonly IBindingPathParser Instance = new PropertyBindingPathParser();

        /// <summary>
        /// \G anchors the match at the start position: for "A.B" the first call takes "A", and the
        /// next call, starting at 1, takes ".B".
        /// </summary>
        private static readonly Regex PathRegex = new Regex(@"\G\s*(\.?)\s*(\w+)\s*");

        public BindingPathParserResult Parse(BindingPathParserContext context)
        {
            Match match = PathRegex.Match(context.Path, context.CurrentPosition);
            if (!match.Success)
            {
                return BindingPathParserResult.Fail;
            }
            
            // A leading dot is accepted only after an earlier step, so ".A" at position 0 fails.
            if (match.Groups[1].Length > 0 && context.CurrentPosition == 0)
            {
                return BindingPathParserResult.Fail;
            }
            
            context.Advance(match.Length);

            string name = match.Groups[2].Value;

            return new BindingPathParserResult(new PropertyBinding { PropertyName = name });
        }
    }
}
