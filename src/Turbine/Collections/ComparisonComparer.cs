using System;
using System.Collections.Generic;

namespace Turbine.Collections
{
	/// <summary>
	/// An <see cref="IComparer{T}"/> over a <see cref="Comparison{T}"/> delegate.
	/// </summary>
	public class ComparisonComparer<T> : IComparer<T>
	{
		private readonly Comparison<T> comparison;

		public ComparisonComparer(Comparison<T> comparison)
		{
			Guard.Argument.IsNotNull(comparison, nameof(comparison));

			this.comparison = comparison;
		}

		public int Compare(T x, T y)
		{
			return comparison(x, y);
		}
	}
}
