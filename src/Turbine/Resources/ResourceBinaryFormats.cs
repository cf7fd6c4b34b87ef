/*
 * Supplies the binary format for resource database metadata. The format is created on first access
 * and reused afterwards.
 */
using Turbine.IO;

namespace Turbine.Resources {
	public class ResourceBinaryFormats {
		private static IObjectFormat<ResourceDatabaseMetadata> resourceDatabaseMetadata;
		public static IObjectFormat<ResourceDatabaseMetadata> ResourceDatabaseMetadata { get { return resourceDatabaseMetadata ?? (resourceDatabaseMetadata = new ResourceDatabaseMetadataBinaryFormat()); } }
	}
}
