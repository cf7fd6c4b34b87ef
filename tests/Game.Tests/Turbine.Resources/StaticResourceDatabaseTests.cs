/*
 * Checks that the static resource database round-trips through its binary formats. It is either
 * poured into an existing ResourceDatabase with PopulateFromBytes or read into a new
 * StaticResourceDatabase when no target is given. The tests also check that the version is
 * detected from a file header and put into file names, and that a stream is refused when its
 * version differs from the format used to read it. CreateDatabase holds two file entries and, when
 * asked, one group entry. Write picks the binary format by version number from
 * ResourceDatabaseVersions.
 */
using System;
using System.IO;
using System.Linq;
using Turbine.Resources;
using Turbine.StaticResources;
using Xunit;

namespace Game.Tests.Turbine.Resources
{
    /// <summary>
    /// Turbine.StaticResources: the static data database the client bootstrapper downloads and
    /// pours into the game's resource database (entries for the data files, group entries for the tables).
    /// </summary>
    public class StaticResourceDatabaseTests
    {
        /// <summary>
        /// Version 1 has no layout for group entries, so only version 2 databases carry the table.
        /// </summary>
        private static StaticResourceDatabase CreateDatabase(bool withTable = true)
        {
            var database = new StaticResourceDatabase();
            // The arguments are id, SHA-1 string, source path, size and version, which is the
            // order in which the assertions below read them back.
            database.AddEntry(new StaticResourceDatabaseEntry("units.json", "5A1C0FFEE", "Data/Tables/units.json", 1234, 7));
            database.AddEntry(new StaticResourceDatabaseEntry("items.json", "0B5E55ED", "Data/Tables/items.json", 99, 3));
            if (withTable)
            {
                // The group lists its member files by their ids and has priority 5.
                database.AddEntry(new StaticResourceDatabaseGroupEntry("GameTables", typeof(string), new[] { "units.json", "items.json" }, 5));
            }
            return database;
        }

        private static byte[] Write(IResourceDatabase database, int version)
        {
            using (var stream = new MemoryStream())
            {
                database.ToStream(stream, StaticResourceBinaryFormats.ResourceDatabaseVersions[version]);
                return stream.ToArray();
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void AWrittenDatabaseIsReadBackIntoTheGameDatabaseWithItsTable(int version)
        {
            // The group entry is added only for version 2, so version 1 writes just the two file
            // entries.
            var bytes = Write(CreateDatabase(withTable: version == 2), version);

            // As ClientBootstrapper does: the game's editable database is populated from the stream.
            var gameDatabase = new ResourceDatabase();
            // PopulateFromBytes fills a database that already exists rather than returning a new
            // one.
            gameDatabase.PopulateFromBytes(bytes, StaticResourceBinaryFormats.ResourceDatabaseVersions[version]);

            // "UNITS.json" finds the entry created as "units.json", so the lookup ignores case.
            var units = gameDatabase.GetEntry<StaticResourceDatabaseEntry>("UNITS.json");
            Assert.NotNull(units);
            Assert.Equal("5A1C0FFEE", units.Sha1);
            Assert.Equal("Data/Tables/units.json", units.SourcePath);
            Assert.Equal(new[] { "Data", "Tables", "units.json" }, units.SourcePathSegments.Segments);
            Assert.Equal(1234, units.Size);
            // Version reads back as unsigned, hence 7u.
            Assert.Equal(7u, units.Version);

            if (version == 2)
            {
                var table = gameDatabase.GetEntries<StaticResourceDatabaseGroupEntry>().Single();
                Assert.Equal("GameTables", table.ResourceId.Value);
                Assert.Equal(typeof(string), table.GroupType);
                Assert.Equal(new[] { "units.json", "items.json" }, table.Files);
                Assert.Equal(5, table.Priority);
                // Two file entries plus the group entry make 3.
                Assert.Equal(3, gameDatabase.EntryCount);
            }
        }

        [Fact]
        public void ReadingWithoutATargetCreatesAStaticResourceDatabase()
        {
            // CurrentResourceDatabaseVersion serves as the index for Write. The read then uses the
            // unversioned ResourceDatabase format.
            var bytes = Write(CreateDatabase(), StaticResourceBinaryFormats.CurrentResourceDatabaseVersion);

            var database = ResourceDatabase.FromBytes(bytes, StaticResourceBinaryFormats.ResourceDatabase);

            // With no target database, FromBytes creates a StaticResourceDatabase itself.
            Assert.IsType<StaticResourceDatabase>(database);
            // TypeCount is 2 for the two entry kinds, although the database holds three entries.
            Assert.Equal(2, database.TypeCount);
            Assert.Equal("items.json", database.GetEntry<StaticResourceDatabaseEntry>("items.json").ResourceId.Value);
        }

        [Fact]
        public void TheVersionOfAFileIsDetectedFromItsHeader()
        {
            var path = Path.Combine(Path.GetTempPath(), "static-" + Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                File.WriteAllBytes(path, Write(CreateDatabase(), 2));
                Assert.Equal(2, StaticResourceBinaryFormats.DetectDatabaseVersion(path));
                Assert.Same(StaticResourceBinaryFormats.ResourceDatabaseVersions[2], StaticResourceBinaryFormats.DetectDatabaseFormat(path));
                // The version is inserted before the extension. For example, "StaticData.dat"
                // becomes "StaticData-v2.dat".
                Assert.Equal("StaticData-v2.dat", StaticResourceBinaryFormats.GetFilenameWithVersion("StaticData.dat"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ADatabaseOfTheOtherVersionIsRefused()
        {
            var bytes = Write(CreateDatabase(), 2);

            // Version 2 bytes are read with the version 1 format. The message names the version
            // found in the stream.
            var exception = Assert.Throws<InvalidOperationException>(
                () => new ResourceDatabase().PopulateFromBytes(bytes, StaticResourceBinaryFormats.ResourceDatabaseVersions[1]));

            Assert.Contains("version of the resource database being loaded is 2", exception.Message);
        }
    }
}
