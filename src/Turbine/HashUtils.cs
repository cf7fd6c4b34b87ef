using System.Collections.Generic;

namespace Turbine
{
	/// <summary>
	/// Combines hash codes of several values; the order of the values matters and null counts as zero.
	/// </summary>
	public static class HashUtils
	{
		private const int Seed = 17;
		private const int Factor = 31;

		public static int Generate(params object[] values)
		{
			return GenerateEnumerable(values);
		}

		public static int GetHashCode(params object[] values)
		{
			return GenerateEnumerable(values);
		}

		public static int GenerateEnumerable<T>(IEnumerable<T> values)
		{
			unchecked
			{
				int hash = Seed;
				if (values != null)
				{
					foreach (var value in values)
					{
						hash = hash * Factor + (value == null ? 0 : value.GetHashCode());
					}
				}

				return hash;
			}
		}
	}
}
