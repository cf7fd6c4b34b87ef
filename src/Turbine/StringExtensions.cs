using System;
using System.Globalization;
using System.Text;

namespace Turbine
{
    /// <summary>
    /// Word splitting and casing of text for display, as the string converter and the binding log
    /// use them. Casing follows the current culture, like ToUpper and ToLower.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Splits run-together words at each capital that starts a new word, for example
        /// "PropertyBinding" gives "Property Binding" and "XmlHTTPRequest" gives
        /// "Xml HTTP Request".
        /// </summary>
        public static string SeperateWords(this string text, string separator)
        {
            Guard.Argument.IsNotNull(text, nameof(text));

            var result = new StringBuilder(text.Length + 8);
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (i > 0 && Char.IsUpper(c))
                {
                    var previous = text[i - 1];
                    var nextIsLower = i + 1 < text.Length && Char.IsLower(text[i + 1]);
                    // A capital starts a word after a lower-case letter or a digit, or ends a run
                    // of capitals when a lower-case letter follows it.
                    if (Char.IsLower(previous) || Char.IsDigit(previous) || (Char.IsUpper(previous) && nextIsLower))
                        result.Append(separator);
                }
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Capitalizes the first letter of each word and lowers the rest ("property binding" gives
        /// "Property Binding").
        /// </summary>
        public static string ToTitleCase(this string text)
        {
            Guard.Argument.IsNotNull(text, nameof(text));

            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
        }

        /// <summary>
        /// Capitalizes the first letter and lowers the rest ("Property Binding" gives
        /// "Property binding").
        /// </summary>
        public static string ToSentenceCase(this string text)
        {
            Guard.Argument.IsNotNull(text, nameof(text));

            if (text.Length == 0)
                return text;

            return text.Substring(0, 1).ToUpper() + text.Substring(1).ToLower();
        }
    }
}
