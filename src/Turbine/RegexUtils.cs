using System.Text.RegularExpressions;

namespace Turbine
{
	public static class RegexUtils
	{
		/// <summary>
		/// A regex matching the whole text against a wildcard pattern: '*' stands for any run of
		/// characters, '?' for one character, everything else for itself.
		/// </summary>
		public static Regex CreateWildcardRegex(string pattern)
		{
			string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return new Regex(regex);
		}
	}
}
