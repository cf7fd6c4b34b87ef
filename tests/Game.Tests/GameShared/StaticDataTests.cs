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
            // A header row and three data rows; "Atlantis" is not a known biome.
            var sheet = Support.Sheet(
                new[] { "Name", "Biome", "Selector" },
                new[] { "north", "North", "BasicSelector" },
                new[] { "atlantis", "Atlantis", "BasicSelector" },
                new[] { "water", "Water", "WaterBiomeNarrowRiverSelector" });

            table.ImportWorksheets(null, new Dictionary<string, string[,]> { { "Main", sheet } }, ec);

            // The bad row is skipped, while the rows before and after it still import.
            Assert.Equal(2, table.Selectors.Count);
            Assert.Equal(TileSelectorKeyword.BasicSelector, table.Selectors[Biome.North].Selector);
            Assert.Equal(TileSelectorKeyword.WaterBiomeNarrowRiverSelector, table.Selectors[Biome.Water].Selector);
            var error = Assert.Throws<Exception>(() => ec.ThrowErrors());
            Assert.Contains("Atlantis", error.Message);
            // The message names the bad value and its row. "Atlantis" is the second data row below
            // the header.
            Assert.Contains("near line 2", error.Message);
        }

        [Fact]
        public void TableWrittenAsJsonLoadsThroughTheStaticDataProvider()
        {
            var imported = Support.TerrainTiles(TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass_Thick);
            // This corner set exists in the imported table and is used to compare one entry after
            // loading.
            var corners = new TerrainCorners(TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass, TerrainType.North_Flat_Grass_Thick, TerrainType.North_Flat_Grass);
            Assert.True(imported.TileCornerInfo.ContainsKey(corners));

            // A unique temp name keeps runs from colliding. The finally block deletes the file
            // even when an assert fails.
            string path = Path.Combine(Path.GetTempPath(), "TerrainTileSelectionTable." + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                File.WriteAllText(path, JsonUtils.Serialize(imported));
                using (var context = new Support.StaticDataContext())
                {
                    // Loads the table from the JSON file into the context's provider, which Get
                    // reads from.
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
    }
}
