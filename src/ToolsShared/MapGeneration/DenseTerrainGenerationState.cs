/*
 * Holds generated terrain heights in a full 2D float grid covering every coordinate from zero to
 * the given maximum, plus a dictionary of explicit overrides. Writing an override also writes the
 * grid, so GetTerrain returns the override value without checking the dictionary.
 */
namespace ToolsShared.MapGeneration
{
    using System.Collections.Generic;
    using GameShared.Map;

    public class DenseTerrainGenerationState : ITerrainGenerationState
    {
        private float[,] _terrain;
        private IDictionary<MapCoord, float> overrideTerrain;

        public DenseTerrainGenerationState(MapCoord i_maxCoords)
        {
            // Each dimension is the maximum plus one because the maximum coordinate is inclusive.
            // Coordinates are truncated to int, and any coordinate outside the grid throws
            // IndexOutOfRangeException.
            _terrain = new float[(int)i_maxCoords.x + 1, (int)i_maxCoords.y + 1];
            overrideTerrain = new Dictionary<MapCoord, float>();
        }

        public IEnumerable<KeyValuePair<MapCoord, float>> GetAllOverrides()
        {
            return overrideTerrain;
        }

        public float GetTerrain(MapCoord i_coord)
        {
            return _terrain[(int)i_coord.x, (int)i_coord.y];
        }

        public void SetOverride(MapCoord coord, float value)
        {
            overrideTerrain[coord] = value;
            SetTerrain(coord, value);
        }

        public void SetTerrain(MapCoord i_coord, float floatValue)
        {
            _terrain[(int)i_coord.x, (int)i_coord.y] = floatValue;
        }

        public bool TryGetOverride(MapCoord coord, out float value)
        {
            return overrideTerrain.TryGetValue(coord, out value);
        }
    }
}
