using System;

using GameShared;
using GameShared.Map;

using Turbine;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Stores double the data of a DynamicPopulationInfoGameObject
    /// so we can hold deterministic data during processing and only
    /// commit it once we are done.
    /// </summary>
    public struct DynamicPopulationInfo
    {
        /// <summary>
        /// How dense the area around this coordinate is allowed to be.
        /// </summary>
        public float Density { get; private set; }

        /// <summary>
        /// How powerful the area around the coordinate can be.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicPopulationInfo" /> struct.
        /// </summary>
        /// <param name="level">How powerful the area around the coordinate can be.</param>
        /// <param name="density">How dense the area around this coordinate is allowed to be.</param>
        public DynamicPopulationInfo(int level, float density)
        {
            Level = level;
            Density = density;
        }
    }

    /// <summary>
    /// Generates and holds complete data on
    /// dynamic population.
    /// </summary>
    public class DynamicPopulationInfoPostProcessor
    {
        /// <summary>
        /// Just the ID we want to produce data for
        /// </summary>
        public DataID ObjectID => inputs.ObjectID;

        /// <summary>
        /// 2-dimensional data on the population info, indexed by x and y coordinates.
        /// </summary>
        private DynamicPopulationInfo[,] populationInfos;

        /// <summary>
        /// The inputs for the post processing
        /// </summary>
        private PostProcessorInputs inputs;

        private MapCoord MinCoord => inputs.Map.Extents.Min;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicPopulationInfoPostProcessor" /> class.
        /// </summary>
        /// <param name="inputs">The inputs for the post-processing.</param>
        public DynamicPopulationInfoPostProcessor(PostProcessorInputs inputs)
        {
            this.inputs = inputs;
        }

        /// <summary>
        /// Gets the results of the run at the coordinate.
        /// </summary>
        /// <param name="coord">Coordinate to get data on.</param>
        /// <returns>Level and density maximums.</returns>
        public DynamicPopulationInfo GetResult(MapCoord coord)
        {
            // Converts a map coordinate to an array index by offsetting from the map's minimum; it
            // only works after Process has completed, since populationInfos is assigned there.
            return populationInfos[(int)(coord.x - MinCoord.x), (int)(coord.y - MinCoord.y)];
        }

        /// <summary>
        /// Processes the provided data to compute level and density information
        /// for the given Dynamic Population array.
        /// </summary>
        /// <returns>A promise that represents the asynchronous operation.</returns>
        public IPromise Process()
        {
            return CreateDynamicPopulationInfo(inputs, inputs.Map.Extents);
        }

        /// <summary>
        /// Creates the dynamic population information.
        /// </summary>
        /// <param name="inputs">Inputs.</param>
        /// <param name="extents">The extents to find data on.</param>
        /// <remarks>
        /// This is everything that will be done beyond managing the promise result.
        /// </remarks>
        /// <returns>A promise that represents the asynchronous operation.</returns>
        private IPromise CreateDynamicPopulationInfo(PostProcessorInputs inputs, MapRect extents)
        {
            // The array is assigned synchronously, before the promise runs, so GetResult sees the
            // right shape but default values until the fill finishes.
            populationInfos = DynamicPopulationUtils.CreateArrayWithExtents<DynamicPopulationInfo>(extents);

            // Densities are requested only after levels resolve, so the two grids are computed one
            // after the other, not in parallel.
            return GetLevels(extents, inputs)
                .ThenWaitFor(levels => GetDensities(extents, inputs)
                            .Then(inputs.Scheduler, densities => FillPopulationInfos(levels, densities)));
        }

        /// <summary>
        /// Fills the population infos with the level and density information provided.
        /// </summary>
        /// <param name="levels">The level information provided.</param>
        /// <param name="densities">The density information provided.</param>
        private void FillPopulationInfos(float[,] levels, float[,] densities)
        {
            lock (populationInfos)
            {
                int ySize = densities.GetLength(1);
                int xSize = densities.GetLength(0);
                for (int y = 0; y < ySize; y++)
                {
                    for (int x = 0; x < xSize; x++)
                    {
                        float density = densities[x, y];
                        // Levels are rounded up, e.g. 2.1 becomes level 3 and 0.0 stays 0.
                        int level = (int)Math.Ceiling(levels[x, y]);
                        populationInfos[x, y] = new DynamicPopulationInfo(level, density);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the levels in the provided minimum rectangle.
        /// </summary>
        /// <param name="rect">The rectangle describing the domain.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns>Deferred math evalution of the level across the domain.</returns>
        private IPromise<float[,]> GetLevels(MapRect rect, PostProcessorInputs inputs)
        {
            DynamicMapPopulationSettings settings = DynamicPopulationUtils.GetSettings(inputs.ObjectID);
            return ComputeModifierArray(rect, inputs, settings.MaxLevel, settings.LevelModifiers);
        }

        /// <summary>
        /// Gets the densities in the provided minimum rectangle.
        /// </summary>
        /// <param name="rect">The rectangle describing the domain.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns>Deferred math evalution of the density across the domain.</returns>
        private IPromise<float[,]> GetDensities(MapRect rect, PostProcessorInputs inputs)
        {
            DynamicMapPopulationSettings settings = DynamicPopulationUtils.GetSettings(inputs.ObjectID);
            return ComputeModifierArray(rect, inputs, settings.MaxDensity, settings.DensityModifiers);
        }

        /// <summary>
        /// Computes the modifier array.
        /// </summary>
        /// <param name="rect">The rectangle used for the domain.</param>
        /// <param name="inputs">The inputs.</param>
        /// <param name="baseValue">The base value to start all of the arrays at.</param>
        /// <param name="modifierIDs">The modifier ids that will be the configuration that determines this specific modifier array.</param>
        /// <returns>Deferred math evalution of the domain.</returns>
        private IPromise<float[,]> ComputeModifierArray(MapRect rect, PostProcessorInputs inputs, float baseValue, System.Collections.Generic.IEnumerable<DataID> modifierIDs)
        {
            // Each cell starts at baseValue and every modifier then multiplies it, so a cell ends
            // as base times the product of all modifiers.
            return Deferred.Start(inputs.Scheduler, () => DynamicPopulationUtils.CreateArrayWithExtents<float>(rect))
                .Then(inputs.Scheduler, results => DynamicPopulationUtils.FillWithValue(results, baseValue))
                .ThenWaitFor(inputs.Scheduler, results => ComputeModifiers(results, rect, inputs, modifierIDs));
        }

        /// <summary>
        /// Computes the modifier data for the provided inputs with the provided modifiers.
        /// </summary>
        /// <param name="results">The results that will be filled in that we are applying the data to.</param>
        /// <param name="rect">The bounds to compute on.</param>
        /// <param name="inputs">The inputs.</param>
        /// <param name="modifierIDs">The modifiers to apply.</param>
        /// <returns>Deferred evaluation of the modifiers applied to the provided results.</returns>
        private IPromise<float[,]> ComputeModifiers(float[,] results, MapRect rect, PostProcessorInputs inputs, System.Collections.Generic.IEnumerable<DataID> modifierIDs)
        {
            // Every modifier runs concurrently and multiplies into the same results array; since
            // multiplication commutes, the order they finish in does not change the outcome.
            System.Collections.Generic.List<IPromise> waitPromises = new System.Collections.Generic.List<IPromise>();

            IPostProcessValueModifier modifier;
            foreach (DataID id in modifierIDs)
            {
                modifier = GetPostProcessModifier(id);
                waitPromises.Add(modifier.GetModifiersInAreaDeferred(rect, inputs)
                                        .Then(inputs.Scheduler, modifiers => AccumulateModifiers(results, modifiers)));
            }

            // With no modifier IDs, WhenAll completes at once and every cell stays baseValue.
            return Deferred.WhenAll(waitPromises).Then(() => results);
        }

        /// <summary>
        /// Gets the specific postprocess modifier.
        /// </summary>
        /// <param name="id">The id we're retrieving an modifier for.</param>
        /// <returns>PostProcessModifier if found. Exception if not found.</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">The modifier has not been registered in the system.</exception>
        private IPostProcessValueModifier GetPostProcessModifier(DataID id)
        {
            PostProcessModifiersService service = ServiceProvider.Current.GetRequiredService<PostProcessModifiersService>();
            IPostProcessValueModifier modifier;
            if (!service.TryGetModifier(id, out modifier))
            {
                throw new System.Collections.Generic.KeyNotFoundException("Error: No modifier found with ID: " + id);
            }
            return modifier;
        }

        /// <summary>
        /// Apply the multipliers provided by the postprocess modifier onto the existing results of the array.
        /// </summary>
        /// <param name="results">The results of the postprocess computation so far.</param>
        /// <param name="modifiers">The new multipliers on top of the computation.</param>
        private void AccumulateModifiers(float[,] results, float[,] modifiers)
        {
            int size_0 = results.GetLength(0);
            int size_1 = results.GetLength(1);
            // Modifier grids must match the result grid cell for cell, because both are indexed by
            // the same offsets.
            if (results.GetLength(0) != modifiers.GetLength(0) ||
                results.GetLength(1) != modifiers.GetLength(1))
            {
                throw new System.InvalidOperationException(String.Format("Error: sizes of modifier and result arrays do not match: {0} vs. {1} or {2} vs. {3} ", size_0, modifiers.GetLength(0), size_1, modifiers.GetLength(1)));
            }

            // The lock keeps concurrent modifier callbacks from interleaving their
            // read-multiply-write on the same cells.
            lock (results)
            {
                for (int y = 0; y < size_1; y++)
                {
                    for (int x = 0; x < size_0; x++)
                    {
                        results[x, y] *= modifiers[x, y];
                    }
                }
            }
        }
    }
}
