/*
 * Generic predicate delegate that returns true or false for a single item.
 */
using Turbine.Data;

namespace Turbine.Collections
{
	public delegate bool ItemFilter<T>( T item );
}
