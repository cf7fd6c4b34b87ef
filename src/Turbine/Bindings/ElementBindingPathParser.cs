/*
 * Parses one bracketed index step, such as "[ 3 ]", at the context's current position into an
 * ElementBinding.
 */
using System.Text.RegularExpressions;

namespace Turbine.Bindings
{
    public class ElementBindingPathParser : IBindingPathParser
    {
        public static readonly IBindingPathParser Instance = new ElementBindingPathParser();

        /// <summary>
        /// \G pins the match to the start position passed to Match, so after optional whitespace
        /// the bracket must begin there; only unsigned digits are accepted.
        /// </summary>
        private static readonly Regex IndexRegex = new Regex(@"\G\s*\[\s*(\d+)\s*\]\s*");

        public BindingPathParserResult Parse(BindingPathParserContext context)
        {
            Match match = IndexRegex.Match(context.Path, context.CurrentPosition);
            if (!match.Success)
            {
                return BindingPathParserResult.Fail;
            }
            
            string indexText = match.Groups[1].Value;
            int    index     = 0;
            // Digits that overflow int, such as [99999999999], match the pattern but fail here,
            // and the exception reports the position before advancing.
            if (!int.TryParse(indexText, out index))
            {
                throw new BindingPathParseException(context.Path, context.CurrentPosition, $"Failed to parse index \"{indexText}\".", null);
            }
            
            context.Advance(match.Length);
            return new BindingPathParserResult(new ElementBinding { Index = index });
        }
    }
}
