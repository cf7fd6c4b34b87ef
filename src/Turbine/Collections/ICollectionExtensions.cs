using System.Collections.Generic;

namespace Turbine.Collections
{
	public static class ICollectionExtensions
	{
		/// <summary>
		/// Adds the items in order, one Add per item.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			Guard.Argument.IsNotNull(collection, nameof(collection));
			Guard.Argument.IsNotNull(items, nameof(items));

			foreach (var item in items)
			{
				collection.Add(item);
			}
		}
	}
}
