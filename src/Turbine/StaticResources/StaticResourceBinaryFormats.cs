using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.Resources;
using Turbine.StaticResources.BinaryFormats;

namespace Turbine.StaticResources
{
    /// <summary>
    /// A static class providing access to the different versions of the static
    /// resource binary formats.
    /// </summary>
    public static class StaticResourceBinaryFormats
    {
        /// <summary>
        /// The current resource database version.
        /// </summary>
        public const int CurrentResourceDatabaseVersion = 2;

        /// <summary>
        /// The <see cref="FourCC" /> Header for a <see cref="IResourceDatabase" />.
        /// </summary>
        public static readonly FourCC DatabaseHeader = new FourCC('V', 'R', 'E', 'S');

        /// <summary>
        /// Gets all the supported version of the static resource database as an array.
        /// </summary>
        /// <value>
        /// The static resource database formats.
        /// </value>
        public static IBinaryObjectFormat<IResourceDatabase>[] ResourceDatabaseVersions { get; } = new IBinaryObjectFormat<IResourceDatabase>[]
        {
            null,
            new ResourceDatabaseBinaryFormat<StaticResourceDatabase, StaticResourceDatabaseEntry>(
                DatabaseHeader, 1, null,
                format => format.WithFormat<StaticResourceDatabaseEntry>(new StaticResourceDatabaseEntryBinaryFormatV1()),
                (reader, entry) => reader),
            new ResourceDatabaseBinaryFormat<StaticResourceDatabase, StaticResourceDatabaseEntry>(
                DatabaseHeader, 2, null,
                format => ConfigureV2(format.ServiceCollection),
                (reader, entry) => reader)
        };

        /// <summary>
        /// Gets the default static resource database format version.
        /// </summary>
        public static IBinaryObjectFormat<IResourceDatabase> ResourceDatabase { get { return ResourceDatabaseVersions[CurrentResourceDatabaseVersion]; } }

        /// <summary>
        /// Gets the name with the version from the file name.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="databaseVersion">The database version.</param>
        /// <returns></returns>
        public static string GetFilenameWithVersion(string filename, int databaseVersion = 0)
        {
            // Zero is the default and means the current version, so callers that omit the argument
            // get the name the current format writes.
            databaseVersion = databaseVersion == 0 ? CurrentResourceDatabaseVersion : databaseVersion;

            // Version 1 files keep the plain name, so older databases are still found without
            // renaming.
            if (databaseVersion == 1)
            {
                return filename;
            }

            var directory = Path.GetDirectoryName(filename) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(filename);
            var extension = Path.GetExtension(filename);

            // For example, "resources.db" at version 2 becomes "resources-v2.db". The version goes
            // before the extension, so the extension stays usable for matching.
            return Path.Combine(directory, string.Format("{0}-v{1}{2}", name, databaseVersion, extension));
        }

        /// <summary>
        /// Detects the database version from a raw resource database file by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static int DetectDatabaseVersion(string path)
        {
            // The file starts with a four-byte header followed by a 32-bit version number. Only
            // those eight bytes are read here.
            using (var stream = File.OpenRead(path))
            using (var reader = new BinaryReader(stream))
            {
                var versionHeader = reader.ReadInt32();
                var version = reader.ReadInt32();

                // Slot zero of the version table is empty, so version 0, negative values and
                // versions past the table fail here before the table is indexed.
                Guard.State.IsTrue(
                    version >= 1 && version < ResourceDatabaseVersions.Length,
                    "Invalid database version.");

                // The expected header comes from the format registered for that version. A file
                // whose header does not match is rejected even when its version number is in
                // range.
                var expectedHeader = ((ResourceDatabaseBinaryFormat)ResourceDatabaseVersions[version]).Header;

                Guard.State.IsTrue(
                    expectedHeader == (FourCC)versionHeader,
                    "The header of the static resource database is incorrect. Got {0:X8} and expected {1:X8}",
                    versionHeader,
                    expectedHeader);

                return version;
            }
        }

        /// <summary>
        /// Detects the database version from a raw resource database file by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static IBinaryObjectFormat<IResourceDatabase> DetectDatabaseFormat(string path)
        {
            // This throws through the same guards as DetectDatabaseVersion, so it never returns
            // the empty slot zero.
            return ResourceDatabaseVersions[DetectDatabaseVersion(path)];
        }

        /// <summary>
        /// Both versions share this service setup and differ only in the entry formats placed in
        /// the resolver dictionary.
        /// </summary>
        private static void ConfigureCommonServicesWithFormats(
            IServiceCollection serviceCollection,
            Action<IDictionary<Type, IBinaryObjectFormat>> configureFormats)
        {
            serviceCollection.AddBinaryObjectFormatResolver(configureFormats);

            serviceCollection.AddValueOwner<IBinaryTypeSerializer>();
            serviceCollection.AddResolvingBinaryObjectFormat();
        }

        /// <summary>
        /// Nothing in this class calls this. The version 1 table entry registers its entry format
        /// directly instead.
        /// </summary>
        private static void ConfigureV1(IServiceCollection serviceCollection)
        {
            ConfigureCommonServicesWithFormats(
                serviceCollection,
                formats =>
                {
                    formats[typeof(StaticResourceDatabaseEntry)] = new StaticResourceDatabaseEntryBinaryFormatV1();
                });
        }

        private static void ConfigureV2(IServiceCollection serviceCollection)
        {
            ConfigureCommonServicesWithFormats(
                serviceCollection,
                formats =>
                {
                    // Version 2 adds a format for group entries. Version 1 registers only plain
                    // entries, so group entries have no version 1 layout here.
                    formats[typeof(StaticResourceDatabaseEntry)] = new StaticResourceDatabaseEntryBinaryFormatV2();
                    formats[typeof(StaticResourceDatabaseGroupEntry)] = new StaticResourceDatabaseGroupEntryBinaryFormat();
                });
        }
    }
}
