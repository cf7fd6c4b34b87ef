/*
 * Selects a display tile from the terrain types at a tile's four corners. For each corner, it
 * gathers the tile's own type plus the in-bounds tiles among the three neighbors that share that
 * corner, and the consensus finder reduces them to one type. The four resulting types are looked
 * up in the corner table. If that combination is missing, a warning is logged and the entry whose
 * four corners all equal the tile's own type is used instead; an exception is thrown if that entry
 * is missing too.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine.Logging;

namespace ToolsShared.MapGeneration
{
    public class TileSelectorByNeighbors : ITerrainDisplayTileSelector
    {
        /// <summary>
        /// Exposes the dictionary passed to the constructor itself, so changes through this
        /// property affect selection.
        /// </summary>
        public IDictionary<TerrainCorners, TerrainDisplayTile> TileCornerInfo { get { return m_tileCornerInfo; } }
        private IDictionary<TerrainCorners, TerrainDisplayTile> m_tileCornerInfo = new Dictionary<TerrainCorners, TerrainDisplayTile>();
        private ILogger Log { get; set; }
        
        /// <summary>
        /// Each inner list is one corner: a diagonal neighbor and the two orthogonal neighbors that
        /// share that corner. The first corner uses +x and -y.
        /// </summary>
        private static readonly List<List<MapCoord>> CORNER_OFFSETS = new List<List<MapCoord>>
        {
            new List<MapCoord> 
            {
                new MapCoord(1, -1),
                new MapCoord(1,  0),
                new MapCoord(0, -1),
            },
            new List<MapCoord>
            {
                new MapCoord(-1, -1),
                new MapCoord(-1,  0),
                new MapCoord(0, -1),
            },
            new List<MapCoord>
            {
                new MapCoord(-1, 1),
                new MapCoord(-1,  0),
                new MapCoord(0,  1),
            },
            new List<MapCoord>
            {
                new MapCoord(1, 1),
                new MapCoord(1,  0),
                new MapCoord(0, 1),
            }
        };

        private ITerrainConsensusFinder m_terrainConsensusFinder;

        private ITerrainConsensusFinder TerrainConsensusFinder
        {
            get { return m_terrainConsensusFinder; }
            set { m_terrainConsensusFinder = value; }
        }


        public TileSelectorByNeighbors(ITerrainConsensusFinder terrainConsensusFinder, IDictionary<TerrainCorners, TerrainDisplayTile> tileCornerInfo)
        {
            Log = LogManager.Current.GetLogger(GetType());
            m_terrainConsensusFinder = terrainConsensusFinder;
            m_tileCornerInfo = tileCornerInfo;
        }

        public TerrainDisplayTile SelectTile(ITerrain terrain, MapCoord coord)
        {
            TerrainType currType = terrain.GetTerrain(coord);
            // Slot i matches CORNER_OFFSETS[i], so TerrainCorners receives the corners in that
            // list's order.
            TerrainType[] consensusFromCorners = new TerrainType[4];
            for (int i = 0; i < 4; ++i)
            {
                IList<KeyValuePair<MapCoord, TerrainType>> options = new List<KeyValuePair<MapCoord, TerrainType>>();
                // The tile's own type is always an option, so a corner with no in-bounds neighbors
                // still gets a value.
                options.Add(new KeyValuePair<MapCoord, TerrainType>(coord, currType));
                for (int j = 0; j < CORNER_OFFSETS[i].Count; ++j)
                {
                    MapCoord neighbor = coord + CORNER_OFFSETS[i][j];
                    // Inclusive on both ends, checked against the terrain's own min and max
                    // coordinates.
                    if (neighbor.x >= terrain.MinCoords.x && neighbor.x <= terrain.MaxCoords.x &&
                        neighbor.y >= terrain.MinCoords.y && neighbor.y <= terrain.MaxCoords.y)
                    {                        
                        options.Add(new KeyValuePair<MapCoord,TerrainType>(neighbor, terrain.GetTerrain(neighbor)));                        
                    }
                }
                consensusFromCorners[i] = m_terrainConsensusFinder.SelectTerrainType(currType, options);
            }

            TerrainCorners info = new TerrainCorners(consensusFromCorners);
            TerrainDisplayTile displayTile;
            // TerrainCorners is the key, so the lookup depends on its equality and hash over the
            // four types.
            if (!m_tileCornerInfo.TryGetValue(info, out displayTile))
            {
                Log.Warn(string.Format("Warning: invalid terrain display tile selected for coord {0}", coord));
                displayTile = GetFallbackTerrain(terrain, coord);
            }
            return displayTile;
        }

        private TerrainDisplayTile GetFallbackTerrain(ITerrain terrain, MapCoord coord)
        {
            TerrainDisplayTile displayTile;
            TerrainType type = terrain.GetTerrain(coord);
            // Fallback key: the same type at all four corners.
            TerrainCorners info = new TerrainCorners(new TerrainType[] { type, type, type, type });
            if (!m_tileCornerInfo.TryGetValue(info, out displayTile))
            {
                throw new System.Exception(string.Format("Error: no fallback found for type {0}", type));
            }
            return displayTile;
        }

    }
}
