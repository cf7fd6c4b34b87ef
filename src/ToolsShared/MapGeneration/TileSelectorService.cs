using GameShared;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Selects the correct Tile selector based on what tiles are needed to represent the biome map.
    /// </summary>
    public class TileSelectorService
    {
        /// <summary>
        /// The different tile selctors that have been added to the system.
        /// </summary>
        private System.Collections.Generic.IDictionary<TileSelectorKeyword, ITerrainDisplayTileSelector> m_tileSelectors;

        /// <summary>
        /// Selectors are built up front, so GetTileSelector only reads the dictionary.
        /// </summary>
        public TileSelectorService()
        {
            m_tileSelectors = new System.Collections.Generic.Dictionary<TileSelectorKeyword, ITerrainDisplayTileSelector>();
            BuildSelectors();
        }

        /// <summary>
        /// Build the currently existing tile selectors
        /// </summary>
        private void BuildSelectors()
        {
            // Both selectors share the same TileCornerInfo table and differ only in how they
            // settle on a consensus terrain.
            TerrainTileSelectionTable terrainTileSelectionTable = StaticDataProvider.Get<TerrainTileSelectionTable>();

            //Anywhere Tiles
            ITerrainConsensusFinder anywhereTerrainSelector = new HighestTerrainTypeSelector();
            ITerrainDisplayTileSelector anywhereTileSelector = new TileSelectorByNeighbors(anywhereTerrainSelector, terrainTileSelectionTable.TileCornerInfo);
            // Dictionary.Add throws on a duplicate keyword, so each keyword can be registered
            // once.
            m_tileSelectors.Add(TileSelectorKeyword.BasicSelector, anywhereTileSelector);


            //Narrow Water Tiles
            ITerrainConsensusFinder narrowWaterTerrainSelector = new WaterBiomeNarrowRiverSelector();
            ITerrainDisplayTileSelector narrowWaterTileSelector = new TileSelectorByNeighbors(narrowWaterTerrainSelector, terrainTileSelectionTable.TileCornerInfo);
            m_tileSelectors.Add(TileSelectorKeyword.WaterBiomeNarrowRiverSelector, narrowWaterTileSelector);
        }

        /// <summary>
        /// Gets the given tile selector.
        /// </summary>
        public ITerrainDisplayTileSelector GetTileSelector(Biome biome)
        {
            TileSelectorTable tileSelectorTable = StaticDataProvider.Get<TileSelectorTable>();
            TileSelectorKeyword tileSelectorKeyword = tileSelectorTable.Selectors[biome].Selector;

            ITerrainDisplayTileSelector selectorToReturn;
            bool success = m_tileSelectors.TryGetValue(tileSelectorKeyword, out selectorToReturn);
            if (!success)
            {
                throw new System.NotImplementedException($"Error: no tile selector entry exists for keyword {tileSelectorKeyword}.");
            }
            return selectorToReturn;
        }
    }
}
