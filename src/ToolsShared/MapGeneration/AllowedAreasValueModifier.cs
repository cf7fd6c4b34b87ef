using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Allows and disallows dynamic population based on specified allowed regions.
    /// </summary>
    public class AllowedAreasValueModifier : IPostProcessValueModifier
    {
        /// <summary>
        /// The ID of the areas that the density is allowed to spawn in.
        /// </summary>
        private string allowedAreasProviderID;

        private const float ALLOWED_MODIFIER = 1.0f;
        private const float DISALLOWED_MODIFIER = 0.0f;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedAreasValueModifier" /> class.
        /// </summary>
        /// <param name="allowedAreasProviderID">The ID of the areas that the density is allowed to spawn in.</param>
        public AllowedAreasValueModifier(string allowedAreasProviderID)
        {
            this.allowedAreasProviderID = allowedAreasProviderID;
        }

        #region IPostProcessValueModifier

        /// <summary>
        /// Builds an array sized to the rect, then fills it with 1 for tiles inside the allowed
        /// region and 0 elsewhere, so multiplying by it zeroes disallowed tiles.
        /// </summary>
        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            return Turbine.Threading.Deferrable.Deferred
                .Start(inputs.Scheduler,
                () => DynamicPopulationUtils.CreateArrayWithExtents<float>(rect))
                .ThenWaitFor<float[,], float[,]>(inputs.Scheduler, arrayToFill => FillAllowedAreas(arrayToFill, rect, inputs));
        }

        /// <summary>
        /// tilesInRegion is indexed [column, row] just like the array being filled, with dimension
        /// 0 as x.
        /// </summary>
        private IPromise<float[,]> FillAllowedAreas(float[,] arrayToFill, MapRect rect, PostProcessorInputs inputs)
        {
            IMapRegionProvider allowedAreasProvider = GetAllowedAreasProvider();
            return allowedAreasProvider.AreTilesInRegionDeferred(inputs.Scheduler, rect)
                .Then(tilesInRegion =>
                {
                    int numColumns = arrayToFill.GetLength(0);
                    int numRows = arrayToFill.GetLength(1);

                    for (int row = 0; row < numRows; ++row)
                    {
                        for (int column = 0; column < numColumns; ++column)
                        {
                            float modifier = DISALLOWED_MODIFIER;
                            if (tilesInRegion[column, row])
                            {
                                modifier = ALLOWED_MODIFIER;
                            }
                            arrayToFill[column, row] = modifier;
                        }
                    }
                    return arrayToFill;
                });
        }

        /// <summary>
        /// Finds the allowed areas modifier.
        /// </summary>
        private IMapRegionProvider GetAllowedAreasProvider()
        {
            MapRegionProviderCollection providers = Turbine.ServiceProvider.Current.GetRequiredService<MapRegionProviderCollection>();

            IMapRegionProvider mapRegionProvider;
            if (!providers.TryGetValue(DataID.GetOrCreate(allowedAreasProviderID), out mapRegionProvider))
            {
                throw new System.NullReferenceException("Error: no region provider registered with ID " + allowedAreasProviderID);
            }

            return mapRegionProvider;
        }
        #endregion
    }
}
