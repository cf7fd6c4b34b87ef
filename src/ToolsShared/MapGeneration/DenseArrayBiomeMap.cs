/*
 * Stores one biome per grid cell in a two-dimensional array filled from a flat row-major list, and
 * answers biome lookups by map coordinate. Either construct it with dimensions and data, or call
 * Init after the parameterless constructor. Until then GetBiome throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class DenseArrayBiomeMap : IBiomeMap
    {
        private Biome[,] _biomeData;

        public DenseArrayBiomeMap()
        {
            
        }
        
        public DenseArrayBiomeMap(int i_width, int i_height, IList<Biome> i_data)
        {
            Init(i_width, i_height, i_data);
        }

        /// <summary>
        /// The list must hold at least width × height entries, and any extra entries are ignored.
        /// The entry at index y*width + x goes to cell [x, y], so with width 4 the entry at index 9
        /// lands at x = 1, y = 2.
        /// </summary>
        public void Init(int i_width, int i_height, IList<Biome> i_data)
        {
            if (i_data.Count < i_width*i_height)
            {
                throw new ArgumentOutOfRangeException("Error: Invalid size for data: " + i_width + ", " + i_height +
                    ". Data received was length: " + i_data.Count);
            }

            _biomeData = new Biome[i_width, i_height];
            for (int y = 0; y < i_height; y++)
            {
                for (int x = 0; x < i_width; x++)
                {
                    _biomeData[x, y] = i_data[y*i_width + x];
                }
            }
        }

        /// <summary>
        /// Returns the largest valid cell indices: a 4 × 3 map gives (3, 2).
        /// </summary>
        public MapCoord GetMaxCoords()
        {
            return new MapCoord(_biomeData.GetLength(0) - 1, _biomeData.GetLength(1) - 1);
        }

        public Biome GetBiome(MapCoord i_pos)
        {
            if (_biomeData == null)
            {
                throw new InvalidOperationException("Error: Can't determine Biome type - Biome data not yet initialized!");
            }
            
            if (_biomeData.GetLength(0) <= i_pos.x || _biomeData.GetLength(1) <= i_pos.y)
            {
                throw new ArgumentOutOfRangeException("Error: Attempted to retrieve biome at position outside of map: " + i_pos);
            }
            
            // The int cast truncates fractional coordinates, so x = 2.7 reads column 2.
            return _biomeData[(int) i_pos.x, (int) i_pos.y];
        }
    }
}
