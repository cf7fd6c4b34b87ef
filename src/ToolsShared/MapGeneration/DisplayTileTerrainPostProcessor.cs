/*
 * Chooses a display tile for each coordinate of an inclusive rectangle by looking up that tile's
 * biome and asking that biome's selector, obtained from the shared TileSelectorService. Process
 * must run before GetResult, because it allocates the result grid and stores the minimum corner
 * that GetResult subtracts from its coordinates.
 */
using System.Runtime.CompilerServices;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine;

namespace ToolsShared.MapGeneration
{
    public class DisplayTileTerrainPostProcessor : ITerrainPostProcessor<TerrainDisplayTile>
    {
        private TerrainDisplayTile[,] m_displayTiles;
        private MapCoord m_minCoord;
        private IMapGenerationInputs m_inputs;


        public DisplayTileTerrainPostProcessor(IMapGenerationInputs inputs)
        {
            m_inputs = inputs;
        }

        public TerrainDisplayTile GetResult(MapCoord coord)
        {
            // Coordinates are absolute map coordinates; subtracting the stored minimum turns them
            // into grid indices, so a coord outside the last processed rectangle is out of range.
            return m_displayTiles[(int)(coord.x - m_minCoord.x),(int)(coord.y - m_minCoord.y)];
        }

        public void Process(ITerrain terrain, MapCoord minCoord, MapCoord maxCoord)
        {
            TileSelectorService selectors = ServiceProvider.Current.GetService<TileSelectorService>();
            // Biome map and selector service are fetched on each Process call.
            IBiomeMap biomeMap = m_inputs.GetBiomeMap();

            m_minCoord = minCoord;
            InitTiles(minCoord, maxCoord);
            MapCoord currCoord = new MapCoord();
            for (int y = (int) minCoord.y; y <= maxCoord.y; ++y)
            {
                currCoord.y = y;
                for (int x = (int) minCoord.x; x <= maxCoord.x; ++x)
                {
                    currCoord.x = x;
                    Biome biome = biomeMap.GetBiome(currCoord);
                    ITerrainDisplayTileSelector selector = selectors.GetTileSelector(biome);
                    m_displayTiles[x - (int) minCoord.x, y - (int) minCoord.y] = selector.SelectTile(terrain, currCoord);
                }
            }
        }

        private void InitTiles(MapCoord minCoord, MapCoord maxCoord)
        {
            // Both bounds are inclusive, hence the +1: min (2,3) and max (4,3) give a 3 by 1 grid.
            m_displayTiles = new TerrainDisplayTile[(int) (maxCoord.x - minCoord.x) + 1, (int) (maxCoord.y - minCoord.y) + 1];
        }
    }
}
