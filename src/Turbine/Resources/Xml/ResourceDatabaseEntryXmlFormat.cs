using System;
using Turbine.DependencyInjection;

namespace Turbine.Resources.Xml
{
	/// <summary>
	/// Provides functionality for the writing of resource database entries to XML.
	/// </summary>
	public class ResourceDatabaseEntryXmlFormat : ResourceDatabaseEntryXmlFormat<ResourceDatabaseEntry>
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="ResourceDatabaseEntryXmlFormat"/> class.
		/// </summary>
		public ResourceDatabaseEntryXmlFormat()
			: base(null)
		{
		}
	}
}
