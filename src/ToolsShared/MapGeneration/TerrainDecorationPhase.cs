using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Class that determines the display tiles for the terrain. This is more complex because
    /// the display tiles are determined by the current tile's biome and the current tile's terrain types
    /// (and possible its neighbors' terrain types).
    /// </summary>
    public class TerrainDecorationPhase
    {
        private ITerrainPostProcessor<TerrainDisplayTile> m_tileProcessor;

        public TerrainDecorationPhase(IMapGenerationInputs inputs)
        {
            m_tileProcessor = new DisplayTileTerrainPostProcessor(inputs);
        }

        /// <summary>
        /// Process must finish before the copy loop, since GetResult reads the array it fills.
        /// </summary>
        public void RunPhase(GeneratedTerrainLayer terrain)
        {
            m_tileProcessor.Process(terrain, terrain.MinCoords, terrain.MaxCoords);
            MapCoord currCoord = new MapCoord();
            for (int y = (int)terrain.MinCoords.y; y <= terrain.MaxCoords.y; ++y)
            {
                currCoord.y = y;
                for (int x = (int)terrain.MinCoords.x; x <= terrain.MaxCoords.x; ++x)
                {
                    currCoord.x = x;
                    terrain.SetDisplayTile(currCoord, m_tileProcessor.GetResult(currCoord));
                }
            }
        }
    }
}
