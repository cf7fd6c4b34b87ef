/*
 * Any for collections: rejects null, then checks Count above zero instead of enumerating.
 */
using System.Collections.Generic;
using Turbine;

namespace System.Linq
{
	public static class TurbineEnumerable
	{
		public static bool Any<TSource>( this ICollection<TSource> source )
		{
			Guard.Argument.IsNotNull( source, nameof( source ) );

			return source.Count > 0;
		}
	}
}
