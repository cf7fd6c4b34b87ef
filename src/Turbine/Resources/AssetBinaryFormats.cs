using System;
using System.Collections.Generic;
using System.IO;
using Turbine.Assets;
using Turbine.Assets.BinaryFormats;
using Turbine.DependencyInjection;
using Turbine.IO;

namespace Turbine.Resources
{
	/// <summary>
	/// Helper methods for loading and saving asset management binary objects.
	/// </summary>
	public static partial class AssetBinaryFormats
	{
		#region Constants

		/// <summary>
		/// The version number of the current (latest) resource database format.
		/// </summary>
		public const int CurrentResourceDatabaseVersion = 2;

		/// <summary>
		/// The header used to encode and decode resource databases.
		/// </summary>
		public static readonly FourCC DatabaseHeader = new FourCC('A', 'D', 'B', '!');

		#endregion

		#region Properties

		/// <summary>
		/// Gets a(n) <see cref="IBinaryObjectFormat{IResourceDatabase}"/> object that represents the binary format of
		/// all supported versions of a EditableResourceDatabase.
		/// </summary>
		public static IBinaryObjectFormat<IResourceDatabase>[] ResourceDatabaseVersions { get; } = new IBinaryObjectFormat<IResourceDatabase>[]
		{
			null,
			new ResourceDatabaseBinaryFormatV1(),
			new ResourceDatabaseBinaryFormatV2()
		};

		/// <summary>
		/// The latest format of a EditableResourceDatabase (CurrentResourceDatabaseVersion).
		/// </summary>
		public static IBinaryObjectFormat<IResourceDatabase> ResourceDatabase => ResourceDatabaseVersions[CurrentResourceDatabaseVersion];

		#endregion

		#region Functions

		/// <summary>
		/// Builds the file name for a given database version, keeping any directory part. Version 1
		/// keeps the bare name, so older files keep working. With the default version 2, "db.bin"
		/// becomes "db-v2.bin".
		/// </summary>
		public static string GetDatabaseFilenameWithVersion(string filename, int databaseVersion = 0)
		{
			// Zero means "use the current version", so callers can leave out the argument.
			databaseVersion = databaseVersion == 0 ? CurrentResourceDatabaseVersion : databaseVersion;

			if (databaseVersion == 1) return filename;

			var directory = Path.GetDirectoryName(filename) ?? string.Empty;
			var name = Path.GetFileNameWithoutExtension(filename);
			var extension = Path.GetExtension(filename);

			return Path.Combine(directory, $"{name}-v{databaseVersion}{extension}");
		}
		
		/// <summary>
		/// Reads the first two 32-bit values, magic then version, and checks them before trusting
		/// the file. Throws through the guard on an unknown version or a header that does not
		/// match.
		/// </summary>
		public static int DetectDatabaseVersion(string path)
		{
			using (var fileStream = File.OpenRead(path))
			using (var reader = new BinaryReader(fileStream))
			{
				var magic = reader.ReadInt32();
				var version = reader.ReadInt32();

				// Slot 0 of the version table is null, so version 0 is rejected here along with
				// versions past the end of the table.
				Guard.State.IsTrue(version >= 1 && version < ResourceDatabaseVersions.Length, "Invalid database version.");

				// The expected header comes from the format for the version that was read. The
				// check runs only after the version is known to be in range.
				var expectedMagic = ((ResourceDatabaseBinaryFormat)ResourceDatabaseVersions[version]).Header;

				Guard.State.IsTrue(expectedMagic == (FourCC)magic, "The header of the resource database is incorrect. Got {0:X8} and expected {1:X8}", magic, expectedMagic);

				return version;
			}
		}

		/// <summary>
		/// Opens and reads the file header on every call; no result is kept.
		/// </summary>
		public static IBinaryObjectFormat<IResourceDatabase> DetectDatabaseFormat(string path)
		{
			return ResourceDatabaseVersions[DetectDatabaseVersion(path)];
		}

		/// <summary>
		/// Registers the resolver with the entry formats of one version before the resolving format
		/// that depends on it.
		/// </summary>
		private static void ConfigureCommonServices(IServiceCollection serviceCollection, Action<IDictionary<Type, IBinaryObjectFormat>> formats)
		{
			serviceCollection.AddBinaryObjectFormatResolver(formats);
			serviceCollection.AddValueOwner<IBinaryTypeSerializer>();
			serviceCollection.AddResolvingBinaryObjectFormat();
		}

		/// <summary>
		/// Version 1 entry formats; kept beside V2 so both file versions can be read.
		/// </summary>
		private static void ConfigureV1(IServiceCollection serviceCollection)
		{
			ConfigureCommonServices(serviceCollection, formats =>
			{
				formats[typeof(AssetBundleResourceDatabaseEntry)] = new AssetBundleResourceDatabaseEntryBinaryFormatV1();
				formats[typeof(AssetInfoResourceDatabaseEntry)] = new AssetInfoResourceDatabaseEntryBinaryFormatV1();
			});
		}

		private static void ConfigureV2(IServiceCollection serviceCollection)
		{
			ConfigureCommonServices(serviceCollection, formats =>
			{
				formats[typeof(AssetBundleResourceDatabaseEntry)] = new AssetBundleResourceDatabaseEntryBinaryFormatV2();
				formats[typeof(AssetInfoResourceDatabaseEntry)] = new AssetInfoResourceDatabaseEntryBinaryFormatV2();
			});
		}

		#endregion
	}
}
