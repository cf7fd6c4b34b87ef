using System;
using System.Text.RegularExpressions;

namespace Turbine
{
	/// <summary>
	/// String tests used to match versions and URIs: a case-insensitive search and '*'/'?' wildcard patterns
	/// ('*' any run of characters, '?' any one character).
	/// </summary>
	public static class StringMatchExtensions
	{
		private static readonly char[] WildcardCharacters = { '*', '?' };

		public static bool CaseInsensitiveContains(this string text, string value)
		{
			Guard.Argument.IsNotNull(text, nameof(text));
			Guard.Argument.IsNotNull(value, nameof(value));
			return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool ContainsWildcardPatterns(this string pattern)
		{
			return pattern != null && pattern.IndexOfAny(WildcardCharacters) >= 0;
		}

		/// <summary>
		/// Whether the whole of <paramref name="text"/> matches <paramref name="pattern"/>.
		/// </summary>
		public static bool MatchWildcard(this string text, string pattern)
		{
			Guard.Argument.IsNotNull(text, nameof(text));
			Guard.Argument.IsNotNull(pattern, nameof(pattern));

			var expression = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return Regex.IsMatch(text, expression, RegexOptions.Singleline);
		}
	}
}
