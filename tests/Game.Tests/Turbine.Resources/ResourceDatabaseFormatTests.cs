/*
 * Checks that an asset resource database with one bundle entry and one asset entry survives a
 * write and read in each binary and XML layout. It also checks that the JSON database format only
 * writes, and which exception a missing file, a wrong header, truncated bytes or an unsupported
 * XML version raises. CreateDatabase builds the same two entries for every test, and Write
 * serializes them through a given format into a byte array. AssertSameEntries compares what is
 * read back with the static Bundle and Asset values. Temporary files get a GUID name and are
 * deleted in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Turbine.Assets;
using Turbine.Assets.Xml;
using Turbine.IO;
using Turbine.Resources;
using Turbine.Resources.Json;
using Xunit;

namespace Game.Tests.Turbine.Resources
{
    /// <summary>
    /// 019/020/021 with 006/008: the asset resource database (bundles and the assets inside them) in the
    /// formats the game writes and the bootstrapper reads, and the errors a missing or damaged file raises.
    /// </summary>
    public class ResourceDatabaseFormatTests
    {
        /// <summary>
        /// Expected values are compared by value after a read, so a constructor field that a format
        /// loses fails Assert.Equal on this entry. The two ResourceId lists are filled so that list
        /// fields are written and read too.
        /// </summary>
        private static readonly AssetBundleResourceDatabaseEntry Bundle = new AssetBundleResourceDatabaseEntry(
            "ui-common", 4, "Assets/Bundles/ui-common", "0AF1", 123456u, 2048, "9f2c",
            new List<ResourceId> { "fonts" }, new List<ResourceId> { "startup" });

        /// <summary>
        /// The last argument repeats the bundle id "ui-common".
        /// </summary>
        private static readonly AssetInfoResourceDatabaseEntry Asset = new AssetInfoResourceDatabaseEntry(
            "Panel.prefab", 2, "Assets/UI/Panel.prefab", "77AB", "ui-common");

        /// <summary>
        /// Returns a new database on each call, so a test that changes one does not affect another.
        /// </summary>
        private static ResourceDatabase CreateDatabase()
        {
            var database = new ResourceDatabase();
            database.AddEntry(Bundle);
            database.AddEntry(Asset);
            return database;
        }

        /// <summary>
        /// Goes through the database's own ToStream with the given format. ToArray copies the
        /// buffer before the stream is disposed.
        /// </summary>
        private static byte[] Write(IResourceDatabase database, IObjectFormat<IResourceDatabase> format)
        {
            using (var stream = new MemoryStream())
            {
                database.ToStream(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The binary layouts carry no bundle hash; the XML one does.
        /// </summary>
        private static void AssertSameEntries(IResourceDatabase database, bool hashKept = false)
        {
            Assert.Equal(2, database.EntryCount);
            // The lookup uses "UI-COMMON" for an entry created as "ui-common", so it passes only
            // if entry lookup ignores case.
            var bundle = database.GetEntry<AssetBundleResourceDatabaseEntry>("UI-COMMON");
            Assert.Equal(hashKept ? Bundle.Hash : null, bundle.Hash);
            // With hashKept false the read hash must be null. It is then set to the expected value
            // so the whole-entry comparison below checks every other field.
            bundle.Hash = Bundle.Hash;
            Assert.Equal(Bundle, bundle);
            // The source path is split on '/'. For example, "Assets/Bundles/ui-common" gives three
            // segments.
            Assert.Equal(new[] { "Assets", "Bundles", "ui-common" }, bundle.SourcePathSegments.Segments);
            Assert.Equal(Asset, database.GetEntry<AssetInfoResourceDatabaseEntry>("Panel.prefab"));
        }

        [Fact]
        public void TheBinaryDatabaseRoundTripsAndNamesItsVersion()
        {
            var bytes = Write(CreateDatabase(), AssetBinaryFormats.ResourceDatabase);

            AssertSameEntries(ResourceDatabase.FromBytes(bytes, AssetBinaryFormats.ResourceDatabase));

            var path = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                File.WriteAllBytes(path, bytes);
                // The default binary format writes version 2, which DetectDatabaseVersion reads
                // from the file header. DetectDatabaseFormat then chooses the reader that FromFile
                // uses.
                Assert.Equal(2, AssetBinaryFormats.DetectDatabaseVersion(path));
                AssertSameEntries(ResourceDatabase.FromFile(path, AssetBinaryFormats.DetectDatabaseFormat(path)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheVersionOneBinaryDatabaseRoundTripsToo()
        {
            // ResourceDatabaseVersions is indexed by version number, so index 1 selects the older
            // binary layout.
            var format = AssetBinaryFormats.ResourceDatabaseVersions[1];

            AssertSameEntries(ResourceDatabase.FromBytes(Write(CreateDatabase(), format), format));
        }

        [Fact]
        public void TheXmlDatabaseRoundTripsFlatAndWithAssetsNestedInTheirBundles()
        {
            var flat = Write(CreateDatabase(), AssetXmlFormats.ResourceDatabaseWithFlatFormatting);
            var nested = Write(CreateDatabase(), AssetXmlFormats.ResourceDatabaseWithNestedBundles);

            AssertSameEntries(ResourceDatabase.FromBytes(flat, AssetXmlFormats.ResourceDatabaseWithFlatFormatting), hashKept: true);
            AssertSameEntries(ResourceDatabase.FromBytes(nested, AssetXmlFormats.ResourceDatabaseWithNestedBundles), hashKept: true);

            var nestedXml = Encoding.UTF8.GetString(nested);
            // The regex needs an AssetInfo start tag right after an AssetBundle start tag, with
            // only whitespace between them. That means the asset is written as a child of its
            // bundle.
            Assert.Matches("<AssetBundle[^>]*>\\s*<AssetInfo", nestedXml);
        }

        [Fact]
        public void TheJsonMetadataRoundTripsAndTheJsonDatabaseIsWriteOnly()
        {
            var createdOn = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            using (var stream = new MemoryStream())
            {
                // The first argument is passed as null, and only the metadata object is
                // serialized.
                ResourceJsonFormats.ResourceDatabaseMetadata.Write(null, stream, new ResourceDatabaseMetadata(createdOn));
                // The timestamp is written with no zone suffix, yet reading it back must still
                // equal the UTC value.
                Assert.Matches("\"createdOn\"\\s*:\\s*\"2024-05-06T07:08:09\"", Encoding.UTF8.GetString(stream.ToArray()));

                // Rewinds so the same bytes are read back.
                stream.Position = 0;
                Assert.Equal(createdOn, ResourceDatabaseMetadata.FromStream(stream, ResourceJsonFormats.ResourceDatabaseMetadata).CreatedOn);
            }

            var json = Encoding.UTF8.GetBytes("{}");
            // Reading fails even for an empty JSON object, so this format can only write.
            Assert.Throws<NotSupportedException>(() => ResourceDatabase.FromBytes(json, new ResourceDatabaseJsonFormat()));
        }

        [Fact]
        public void AMissingOrDamagedDatabaseFailsWithTheFormatsError()
        {
            var missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".dat");
            Assert.Throws<FileNotFoundException>(() => ResourceDatabase.FromFile(missing, AssetBinaryFormats.ResourceDatabase));

            // Bytes from the static-resource format have a different header, so the asset binary
            // reader rejects them.
            var staticBytes = Write(new ResourceDatabase(), global::Turbine.StaticResources.StaticResourceBinaryFormats.ResourceDatabase);
            var wrongHeader = Assert.Throws<InvalidOperationException>(() => ResourceDatabase.FromBytes(staticBytes, AssetBinaryFormats.ResourceDatabase));
            Assert.Contains("header of the resource database is incorrect", wrongHeader.Message);

            var bytes = Write(CreateDatabase(), AssetBinaryFormats.ResourceDatabase);
            // Dropping the last six bytes keeps the header but ends the data partway through, so
            // the reader runs past the end of the stream.
            var truncated = bytes.Take(bytes.Length - 6).ToArray();
            Assert.Throws<EndOfStreamException>(() => ResourceDatabase.FromBytes(truncated, AssetBinaryFormats.ResourceDatabase));

            // The XML reader accepts FormatVersion 1 only, so version 2 is refused with that
            // message.
            var xml = Encoding.UTF8.GetBytes("<ResourceDatabase FormatVersion=\"2\" />");
            var wrongVersion = Assert.Throws<InvalidOperationException>(() => ResourceDatabase.FromBytes(xml, AssetXmlFormats.ResourceDatabaseWithFlatFormatting));
            Assert.Contains("only version 1 is supported", wrongVersion.Message);
        }
    }
}
