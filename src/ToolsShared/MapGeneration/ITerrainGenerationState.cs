using System.Collections.Generic;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Internal State object for the generation of the terrain.  It is used
    /// to initialize all of the coord values and updated as the steps
    /// are followed.  No state from this class should be cached between
    /// generation steps
    /// </summary>
    internal interface ITerrainGenerationState
    {
        /// <summary>
        /// Heights are floats.
        /// </summary>
        void SetTerrain(MapCoord i_coord, float floatValue);
        float GetTerrain(MapCoord i_coord);

        /// <summary>
        /// Overrides pin tile heights; the optimization phase re-applies them after every gradient
        /// step, overwriting any change.
        /// </summary>
        void SetOverride(MapCoord coord, float value);
        bool TryGetOverride(MapCoord coord, out float value);

        IEnumerable<KeyValuePair<MapCoord, float>> GetAllOverrides();
    }

}
