using Turbine.IO;

namespace Turbine.Resources
{
	public static partial class AssetBinaryFormats
	{
		/// <summary>
		/// Version 1 of the asset resource database: entries with their source path written as one string.
		/// </summary>
		public class ResourceDatabaseBinaryFormatV1 : ResourceDatabaseBinaryFormat
		{
			public ResourceDatabaseBinaryFormatV1()
				: base(DatabaseHeader, 1, ConfigureV1)
			{
			}
		}

		/// <summary>
		/// Version 2 of the asset resource database: entries with their source path written segment by segment.
		/// </summary>
		public class ResourceDatabaseBinaryFormatV2 : ResourceDatabaseBinaryFormat
		{
			public ResourceDatabaseBinaryFormatV2()
				: base(DatabaseHeader, 2, ConfigureV2)
			{
			}
		}
	}
}
