using System;
using System.Collections.Generic;

namespace Turbine.Resources
{
	/// <summary>
	/// A resource database entry filter class.
	/// </summary>
	public interface IResourceDatabaseEntryFilter
	{
		/// <summary>
		/// Filters the entry list.
		/// </summary>
		/// <param name="serviceProvider">The service provider to query.</param>
		/// <param name="source">The source list to filter.</param>
		/// <returns>The resulting entries in the filtered list.</returns>
		IEnumerable<ResourceDatabaseEntry> FilterEntries(IServiceProvider serviceProvider, IEnumerable<ResourceDatabaseEntry> source);
	}
}
