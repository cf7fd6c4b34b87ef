using System.Linq;
using System.Xml;
using Turbine.IO;
using Turbine.Xml;

namespace Turbine.Resources.Xml
{
	/// <summary>
	/// Provides functionality for the reading and writing of resource-related objects to and from a file system via XML.
	/// </summary>
	public class ResourceXmlFormats
	{
		/// <summary>
		/// Gets an object format that can read and write resource database metadata objects.
		/// </summary>
		public static IObjectFormat<ResourceDatabaseMetadata> ResourceDatabaseMetadata => resourceDatabaseMetadata ?? (resourceDatabaseMetadata = new ResourceDatabaseMetadataXmlFormat());
		/// <summary>
		/// An object format that can read and write resource database metadata objects.
		/// </summary>
		private static IObjectFormat<ResourceDatabaseMetadata> resourceDatabaseMetadata;
	}
}
