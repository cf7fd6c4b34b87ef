using System.Collections.Generic;

namespace Turbine.Collections
{
	/// <summary>
	/// Joins a sequence of strings with a separator, as string.Join does.
	/// </summary>
	public static class StringEnumerableExtensions
	{
		public static string Join(this IEnumerable<string> values, string separator)
		{
			Guard.Argument.IsNotNull(values, nameof(values));
			return string.Join(separator, values);
		}
	}
}
