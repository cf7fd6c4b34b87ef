using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;

using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Modifies the values of population in a linear falloff based on other modification.
    /// </summary>
    public abstract class LinearFalloffDistanceValueModifier : IPostProcessValueModifier
    {
        #region Protected methods

        protected abstract float GetFalloffDistance(MapRect rect, PostProcessorInputs inputs, EpicenterSubset.EpicenterData subsetData);

        protected abstract IEnumerable<DynamicNodeEpicenterMetadata> GetAllEpicenters(MapRect rect, PostProcessorInputs inputs, out EpicenterSubset subset);

        /// <summary>
        /// Each cell takes the strongest influence of any epicenter in range; cells reached by no
        /// epicenter get 0.
        /// </summary>
        private float[,] GetModifiersInArea(MapRect rect, PostProcessorInputs inputs)
        {
            int width = (int)Math.Ceiling(rect.Width);
            int height = (int)Math.Ceiling(rect.Height);
            float[,] modifiers = DynamicPopulationUtils.CreateArrayWithExtents<float>(rect);

            //Starting at the farthest out prob range. The closer we get to the 
            //epicenter, the less we want to descramble the value.
            float falloffDist = 0;

            EpicenterSubset subset;
            IEnumerable<DynamicNodeEpicenterMetadata> epicenters = GetAllEpicenters(rect, inputs, out subset);
            Dictionary<DynamicNodeEpicenterMetadata, float> epicenterMetadataToFalloffDist = new Dictionary<DynamicNodeEpicenterMetadata, float>();
            foreach (DynamicNodeEpicenterMetadata epicenter in epicenters)
            {
                // Every epicenter must have an entry in subset.Data, or the indexer throws here.
                epicenterMetadataToFalloffDist.Add(epicenter, GetFalloffDistance(rect, inputs, subset.Data[epicenter.DID]));
            }

            float maxModifierValue = 0;

            MapCoord currentCoords = new MapCoord(0, 0);
            for (int yOffset = 0; yOffset < height; ++yOffset)
            {
                currentCoords.y = yOffset + rect.Min.y;
                for (int xOffset = 0; xOffset < width; ++xOffset)
                {
                    currentCoords.x = xOffset + rect.Min.x;
                    maxModifierValue = 0.0f;
                    foreach (DynamicNodeEpicenterMetadata currentEpicenter in epicenters)
                    {
                        falloffDist = epicenterMetadataToFalloffDist[currentEpicenter];
                        // Distances are compared squared, so the square root is taken only for
                        // epicenters within range.
                        float locInfluenceSq = currentEpicenter.CenterCoord.GetDistSquared(currentCoords);

                        //if this distance is further than the falloff value, just don't do anything for this coordinate
                        if (locInfluenceSq > falloffDist * falloffDist)
                        {
                            continue;
                        }
                        // Falloff is linear: with falloff 10, multiplier 2 and a distance of 5,
                        // the value is (1 - 5/10) * 2 = 1.
                        float locInfluence = (float)Math.Sqrt(locInfluenceSq);

                        //Generate the linear falloff distance ensuring that we do not include the epicenter location in our range.
                        maxModifierValue = Math.Max(maxModifierValue, Math.Max(0.0f, (1 - locInfluence / falloffDist) * subset.Data[currentEpicenter.DID].StartingMultiplier));
                    }

                    //and apply to the proper location.
                    modifiers[xOffset, yOffset] = maxModifierValue;
                }
            }
            return modifiers;
        }
        #endregion

        #region IPostProcessValueModifier

        /// <summary>
        /// The grid is computed entirely on the scheduler, since GetModifiersInArea reads the
        /// epicenters synchronously.
        /// </summary>
        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            //Wait for the epicenters because the other deferreds wouldn't wait for it and we would catch the null reference.
            return Deferred.Start(inputs.Scheduler, () => GetModifiersInArea(rect, inputs));
        }
        #endregion
    }
}
