/*
 * Returns map coordinates for decoration placement computed from the given inputs.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public interface IDecoPlacer
    {
        IEnumerable<MapCoord> FindPlacesInArea(DecoGenerationInputs inputs);
    }
}
