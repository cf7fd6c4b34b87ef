/*
 * Enumerates token kinds for style sheet text; members have no explicit values, so each number
 * follows declaration order.
 */
namespace Turbine.Unity.Styling
{
    public enum StyleSheetTokenType
    {
        /// <summary>
        /// None is zero, so an unset token type reads as None.
        /// </summary>
        None,
        Whitespace,
        Comment,
        Delimiter,
        RawDefinitionValue,
        Comma,
        Colon,
        SemiColon,
        CurlyBracketOpen,
        CurlyBracketClose,
        SquareBracketOpen,
        SquareBracketClose,
        ParenthesisOpen,
        ParenthesisClose,
        Identifier,
        MatchOperator,
        Function,
        AtKeyword,
        Hash,
        String,
        Url,
        Number,
        Dimension,
        Percentage,
        UnicodeRange,
        Column,
    }
}
