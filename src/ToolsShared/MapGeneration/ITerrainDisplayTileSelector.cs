using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Returns the specific terrain display to use for a map coordinate
    /// </summary>
    public interface ITerrainDisplayTileSelector
    {
        /// <summary>
        /// Chooses the display tile for one coordinate.
        /// </summary>
        TerrainDisplayTile SelectTile(ITerrain terrain, MapCoord coord);
    }
}
