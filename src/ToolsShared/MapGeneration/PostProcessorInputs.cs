/*
 * Provides generic per-cell modifiers for map generation, each producing a float[,] over a MapRect
 * through a promise. CombineModifier waits for all inner modifiers and folds their grids into a
 * seed value, multiplying or taking the maximum depending on the subclass. DistanceFalloffModifier
 * flood-fills outward from a center with a linearly falling value on the scheduler.
 * EpicenterSubsetModifier builds one such falloff per epicenter of a subset and takes their
 * maximum. ValueThresholdModifier maps another modifier's grid to one of two values depending on
 * whether each cell lies in a range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.Threading.Deferrable;
using Turbine;
using GameShared;
using GameShared.Map;

namespace ToolsShared.MapGeneration
{
    public abstract class CombineModifier : IPostProcessValueModifier
    {
        private IEnumerable<IPostProcessValueModifier> internalModifiers;
        /// <summary>
        /// Seed for every cell before folding; with no inner modifiers it is the whole result, e.g.
        /// a level product with no level modifiers equals MaxLevel everywhere.
        /// </summary>
        private float startingValue = 1.0f;

        public CombineModifier(IEnumerable<IPostProcessValueModifier> internalModifiers, float startingValue = 1.0f)
        {
            this.internalModifiers = internalModifiers;
            this.startingValue = startingValue;
        }

        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            var promises = new List<IPromise<float[,]>>();
            foreach (var modifier in internalModifiers)
            {
                // Every inner modifier is started before WhenAll waits, rather than one after
                // another.
                promises.Add(modifier.GetModifiersInAreaDeferred(rect, inputs));
            }

            return Deferred.WhenAll(promises).Then(
                internalModifierResults =>
                {
                    float[,] arrayToFill = DynamicPopulationUtils.CreateArrayWithExtents<float>(rect);

                    for (int i = 0; i < arrayToFill.GetLength(0); i++)
                    {
                        for (int j = 0; j < arrayToFill.GetLength(1); j++)
                        {
                            arrayToFill[i, j] = startingValue;
                            foreach (float[,] result in internalModifierResults)
                            {
                                // For Multiply with seed 2 and inner values 0.5 and 3, a cell
                                // becomes 2 * 0.5 * 3 = 3.
                                arrayToFill[i, j] = Combine(arrayToFill[i, j], result[i, j]);
                            }
                        }
                    }
                    return arrayToFill;
                }
            );
        }

        protected abstract float Combine(float oldVal, float newVal);
    }

    public class MultiplyCombineModifier : CombineModifier
    {
        public MultiplyCombineModifier(IEnumerable<IPostProcessValueModifier> internalModifiers, float startingValue = 1.0f) : base(internalModifiers, startingValue) { }

        protected override float Combine(float oldVal, float newVal)
        {
            return oldVal * newVal;
        }
    }

    public class MaxCombineModifier : CombineModifier
    {
        /// <summary>
        /// Seed 0 means a cell whose inner values are all negative still reads 0.
        /// </summary>
        public MaxCombineModifier(IEnumerable<IPostProcessValueModifier> internalModifiers, float startingValue = 0f) : base(internalModifiers, startingValue) { }

        protected override float Combine(float oldVal, float newVal)
        {
            return Math.Max(oldVal, newVal);
        }
    }

    public class DistanceFalloffModifier : IPostProcessValueModifier
    {
        protected MapCoord Center { get; set; }
        protected float FalloffDistance { get; set; }
        protected float StartMultiplier { get; set; }

        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            // The flood fill runs as a deferred task on the caller's scheduler.
            return Deferred.Start<float[,]>(inputs.Scheduler, () =>
            {
                return this.GetModifiersInArea(rect, inputs);
            });
        }

        private float[,] GetModifiersInArea(MapRect rect, PostProcessorInputs inputs)
        {
            float[,] arrayToFill = DynamicPopulationUtils.CreateArrayWithExtents<float>(rect);
            // Marks cells already queued, so each cell is visited once.
            bool[,] checkedCoords = DynamicPopulationUtils.CreateArrayWithExtents<bool>(rect);

            Queue<MapCoord> openList = new Queue<MapCoord>();

            // Center MUST BE in bounds
            int centerX = (int)(Center.x - rect.X);
            int centerY = (int)(Center.y - rect.Y);
            // Clamps the start cell into the grid; e.g. with rect.X 100, width 50 and Center.x
            // 170, centerX goes from 70 to 49, while distances are still measured to the true
            // Center.
            centerX = Math.Max(0, Math.Min(centerX, (int)rect.Width - 1));
            centerY = Math.Max(0, Math.Min(centerY, (int)rect.Height - 1));

            openList.Enqueue(new MapCoord(rect.X + centerX, rect.Y + centerY));
            checkedCoords[centerX, centerY] = true;
            while (openList.Count > 0)
            {
                MapCoord coord = openList.Dequeue();
                int i = (int)(coord.x - rect.X);
                int j = (int)(coord.y - rect.Y);
                float amount = this.GetMultiplier(coord, arrayToFill);
                arrayToFill[i, j] = amount;

                // Written as !(amount <= 0f), so expansion stops at cells valued 0 or less while a
                // NaN amount still expands; cells past the falloff edge are never queued and keep
                // the grid's initial value.
                if (!(amount <= 0f))
                {
                    this.AddNeighbors(coord, openList, checkedCoords, rect);
                }
            }
            return arrayToFill;
        }

        public float GetMultiplier(MapCoord coord, float[,] results)
        {
            float distance = (float)Math.Sqrt(MapCoordUtils.GetDistSquared(coord, Center));
            // Linear falloff: with FalloffDistance 10 and StartMultiplier 2, a cell 5 away gets (1
            // - 0.5) * 2 = 1, and any cell 10 or more away gets 0.
            return Math.Max(0, ((1f - distance / FalloffDistance) * StartMultiplier));
        }

        /// <summary>
        /// Queues the eight surrounding cells that lie inside the grid and were not yet queued,
        /// marking each at once so no cell is queued twice.
        /// </summary>
        private void AddNeighbors(MapCoord coord, Queue<MapCoord> openList, bool[,] closed, MapRect rect)
        {
            int width = closed.GetLength(0);
            int height = closed.GetLength(1);
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i != 0 || j != 0)
                    {
                        MapCoord nextCoord = new MapCoord(coord.x + i, coord.y + j);
                        int nextX = (int)(nextCoord.x - rect.X);
                        int nextY = (int)(nextCoord.y - rect.Y);

                        if (nextX >= 0 && nextX < width && nextY >= 0 && nextY < height && !closed[nextX, nextY])
                        {
                            openList.Enqueue(nextCoord);
                            closed[nextX, nextY] = true;
                        }
                    }
                }
            }
        }
    }

    public class EpicenterFalloffModifier : DistanceFalloffModifier
    {
        /// <summary>
        /// Missing metadata throws at construction, which for EpicenterSubsetModifier happens
        /// during each GetModifiersInAreaDeferred call.
        /// </summary>
        public EpicenterFalloffModifier(DataID epicenterID, float falloffDistance, float startMultiplier)
        {
            DynamicNodeEpicenterMetadata metadata;
            if (!StaticDataProvider.Get<DynamicNodeEpicenterMetadataTable>().TryGet(epicenterID, out metadata))
            {
                throw new Exception(string.Format("No metadata found for epicenter {0}", epicenterID));
            }

            this.Center = metadata.CenterCoord;
            this.FalloffDistance = falloffDistance;
            this.StartMultiplier = startMultiplier;
        }
    }

    public class EpicenterSubsetModifier : IPostProcessValueModifier
    {
        private DataID epicenterSubsetID;

        public EpicenterSubsetModifier(DataID epicenterSubsetID)
        {
            this.epicenterSubsetID = epicenterSubsetID;
        }

        /// <summary>
        /// Builds fresh falloff modifiers on every call from the subset table; a missing subset or
        /// epicenter throws synchronously instead of failing the promise.
        /// </summary>
        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            EpicenterSubset subset;
            if (!StaticDataProvider.Get<EpicenterSubsetTable>().TryGet(epicenterSubsetID, out subset))
            {
                throw new Exception(string.Format("Error: no epicenter found with subset {0}", epicenterSubsetID));
            }

            var innerModifiers = new List<IPostProcessValueModifier>();
            foreach (var epicenterData in subset.Data)
            {
                DataID epicenterID = epicenterData.Key;
                float falloff = epicenterData.Value.Falloff;
                float startMult = epicenterData.Value.StartingMultiplier;
                var innerModifier = new EpicenterFalloffModifier(epicenterID, falloff, startMult);
                innerModifiers.Add(innerModifier);
            }
            // Per-cell maximum of all falloffs with seed 0, so overlapping epicenters do not add
            // up and an empty subset yields all zeros.
            var maxModifier = new MaxCombineModifier(innerModifiers, 0f);
            return maxModifier.GetModifiersInAreaDeferred(rect, inputs);
        }
    }

    public class ValueThresholdModifier : IPostProcessValueModifier
    {
        private IPostProcessValueModifier baseModifier;
        private float minThreshold = 0f;
        private float maxThreshold;
        private float valueOutside;
        /// <summary>
        /// These defaults apply only with the single-argument constructor: range [0, 0], inside 1
        /// and outside 0, so only cells exactly 0 become 1.
        /// </summary>
        private float valueInside = 1f;

        public ValueThresholdModifier(IPostProcessValueModifier baseModifier)
        {
            this.baseModifier = baseModifier;
        }

        public ValueThresholdModifier(IPostProcessValueModifier baseModifier, float minThreshold, float maxThreshold, float valueInside = 1f, float valueOutside = 0f)
        {
            this.baseModifier = baseModifier;
            this.SetThresholds(minThreshold, maxThreshold);
            this.SetValues(valueInside, valueOutside);
        }

        protected void SetThresholds(float minThreshold, float maxThreshold)
        {
            this.minThreshold = minThreshold;
            this.maxThreshold = maxThreshold;
        }

        protected void SetValues(float valueInside, float valueOutside)
        {
            this.valueInside = valueInside;
            this.valueOutside = valueOutside;
        }

        public virtual IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            return baseModifier.GetModifiersInAreaDeferred(rect, inputs).Then(
                values =>
                {
                    // Overwrites the base grid in place and returns it; both bounds are inclusive,
                    // and a NaN value fails both comparisons and so becomes valueInside.
                    for (int i = 0; i < values.GetLength(1); i++)
                    {
                        for (int j = 0; j < values.GetLength(0); j++)
                        {
                            if (values[j, i] < minThreshold || values[j, i] > maxThreshold)
                            {
                                values[j, i] = this.valueOutside;
                            }
                            else
                            {
                                values[j, i] = this.valueInside;
                            }
                        }
                    }

                    return values;
                }
            );
        }
    }
}
