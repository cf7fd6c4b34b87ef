using System.Collections.Generic;

namespace Turbine.Collections
{
	/// <summary>
	/// A dictionary whose key comparer has a known type <typeparamref name="TComparer"/>. A copy
	/// takes the source's entries and comparer.
	/// </summary>
	public abstract class FastDictionaryBase<TKey, TValue, TComparer> : Dictionary<TKey, TValue>
		where TComparer : IEqualityComparer<TKey>
	{
		public new TComparer Comparer => (TComparer)base.Comparer;

		protected FastDictionaryBase(FastDictionaryBase<TKey, TValue, TComparer> src)
			: base(src, src.Comparer)
		{
		}
	}
}
