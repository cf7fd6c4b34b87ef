/*
 * Covers three static-data paths. A worksheet import must keep good rows and report a bad one with
 * its row number. A table imported, written as JSON and loaded back through the static data
 * provider must keep its entries. Avro record bytes written with WriteToFile must land on disk
 * byte for byte. The temp files the tests create are deleted in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Xunit;

namespace Game.Tests.GameShared
{
    [Collection(GameSharedCollection.Name)]
    public class StaticDataTests
    {
        [Fact]
        public void WorksheetRowsImportAndABadRowIsReportedWithoutStoppingTheRest()
        {
            var table = new TileSelectorTable();
            var ec = ErrorCollector.CreateRoot("TileSelectors.xlsx");
            // Counting the header as row 0, the atlantis row is row 2; its biome name is the one
            // expected to be rejected.
            var sheet = Support.Sheet(
                new[] { "Name", "Biome", "Selector" },
                new[] { "north", "North", "BasicSelector" },
                new[] { "atlantis", "Atlantis", "BasicSelector" },
                new[] { "water", "Water", "WaterBiomeNarrowRiverSelector" });

            table.ImportWorksheets(null, new Dictionary<string, string[,]> { { "Main", sheet } }, ec);

            // North and Water still import even though the row between them failed.
            Assert.Equal(2, table.Selectors.Count);
            Assert.Equal(TileSelectorKeyword.BasicSelector, table.Selectors[Biome.North].Selector);
            Assert.Equal(TileSelectorKeyword.WaterBiomeNarrowRiverSelector, table.Selectors[Biome.Water].Selector);
            // Errors are collected during the import and thrown together only when ThrowErrors is
            // called.
            var error = Assert.Throws<Exception>(() => ec.ThrowErrors());
            Assert.Contains("Atlantis", error.Message);
            Assert.Contains("near line 2", error.Message);
        }

        [Fact]
        public void TableWrittenAsJsonLoadsThroughTheStaticDataProvider()
        {
            // Two types give 2 to the fourth, 16 rows, one for every corner combination.
            var imported = Support.TerrainTiles(TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass_Thick);
            var corners = new TerrainCorners(TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass_Thick, TerrainType.North_Flat_Grass);
            Assert.True(imported.TileCornerInfo.ContainsKey(corners));

            string path = Path.Combine(Path.GetTempPath(), "TerrainTileSelectionTable." + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                File.WriteAllText(path, JsonUtils.Serialize(imported));
                // The context points the provider locator at its own provider and restores the
                // previous one on dispose, so StaticDataProvider.Get reads the file just loaded.
                using (var context = new Support.StaticDataContext())
                {
                    context.Provider.LoadType(typeof(TerrainTileSelectionTable), new[] { path });

                    var loaded = StaticDataProvider.Get<TerrainTileSelectionTable>();
                    Assert.Equal(imported.TileCornerInfo.Count, loaded.TileCornerInfo.Count);
                    Assert.Equal(imported.TileCornerInfo[corners].TileDID, loaded.TileCornerInfo[corners].TileDID);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BinaryRecordBytesWrittenToAFileAreKeptAsGiven()
        {
            // A record of a long (-65, zig-zag 0x81 0x01: not valid UTF-8) and the string "abc", as Avro writes it.
            var record = new byte[] { 0x81, 0x01, 0x06, (byte)'a', (byte)'b', (byte)'c' };
            string path = Path.Combine(Path.GetTempPath(), "record." + Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                AvroSerializerExtensions.WriteToFile(path, record);

                // The bytes must match exactly, including the two bytes that are not valid UTF-8.
                Assert.Equal(record, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
