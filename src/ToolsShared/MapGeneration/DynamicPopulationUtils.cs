using System;
using GameShared;
using GameShared.Map;

using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Dynamic population utilities,
    /// </summary>
    public static class DynamicPopulationUtils
    {
        /// <summary>
        /// Gets the settings stored for a given dynamic map population.
        /// </summary>
        /// <param name="id">The identifier of the dynamic map population.</param>
        /// <returns>The specified dynamic map population settings.</returns>
        public static DynamicMapPopulationSettings GetSettings(DataID id)
        {
            DynamicMapPopulationSettingsTable settingsTable = StaticDataProvider.Get<DynamicMapPopulationSettingsTable>();
            return settingsTable.Get(id);
        }

        /// <summary>
        /// Creates an array that fits the extents.
        /// </summary>
        /// <typeparam name="T">The type the array should be.</typeparam>
        /// <param name="extents">The extents.</param>
        /// <returns>An array fitting the given extents.</returns>
        public static T[,] CreateArrayWithExtents<T>(MapRect extents)
        {
            // Fractional extents are rounded up, e.g. a width of 10.2 gives 11 columns; dimension
            // 0 is x and dimension 1 is y.
            return new T[(int)Math.Ceiling(extents.Width), (int)Math.Ceiling(extents.Height)];
        }

        /// <summary>
        /// Fills an array with the provided filler.
        /// </summary>
        /// <typeparam name="T">The type of the array to fill.</typeparam>
        /// <param name="arrayToFill">The array to have its values filled in.</param>
        /// <param name="value">The level of all cells in the grid.</param>
        /// <returns>The provided array filled in with the level info.</returns>
        public static T[,] FillWithValue<T>(this T[,] arrayToFill, T value)
        {
            int xSize = arrayToFill.GetLength(0);
            int ySize = arrayToFill.GetLength(1);

            for (int y = 0; y < ySize; ++y)
            {
                for (int x = 0; x < xSize; ++x)
                {
                    arrayToFill[x, y] = value;
                }
            }
            return arrayToFill;
        }
    }
}
