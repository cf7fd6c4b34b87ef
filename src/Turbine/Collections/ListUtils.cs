/*
 * Holds one shared, read-only empty list for each element type T.
 */
namespace Turbine.Collections
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	
	public static class ListUtils<T>
	{
		public static readonly IList<T> Empty = new ReadOnlyCollection<T>(new List<T>());
	}
}
