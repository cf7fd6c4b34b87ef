/*
 * PostProcessorInputs bundles the scheduler, map and object ID that a modifier needs.
 * TerrainDensityPostprocModifier reads the terrain types for a rectangle and turns each one into
 * the density multiplier configured for that object.
 */
namespace ToolsShared.MapGeneration
{
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using GameShared;
    using GameShared.Map;

    public class PostProcessorInputs
    {
        public ITaskScheduler Scheduler { get; set; }
        public ILayeredMap Map { get; set; }
        public DataID ObjectID { get; set; }
    }

    public class TerrainDensityPostprocModifier : IPostProcessValueModifier
    {
        public IPromise<float[,]> GetModifiersInAreaDeferred(MapRect rect, PostProcessorInputs inputs)
        {
            IMapLayer terrainLayer = inputs.Map.GetLayer(MapLayerType.Terrain);
            // The terrain layer must implement IDeferredTerrain; otherwise the cast throws
            // InvalidCastException.
            var terrain = (IDeferredTerrain)terrainLayer;
            var terrainTypes = terrain.GetTerrainInAreaDeferred(rect);

            return terrainTypes.Then(inputs.Scheduler, (types) => ProcessTerrain(types, inputs));
        }

        private float[,] ProcessTerrain(TerrainType[,] terrainTypes, PostProcessorInputs inputs)
        {
            var sizeX = terrainTypes.GetLength(1);
            var sizeY = terrainTypes.GetLength(0);
            // The output has the same dimensions as the input array, and each cell holds the
            // multiplier for the terrain type in the same cell.
            var postprocResults = new float[sizeY, sizeX];
            var objID = inputs.ObjectID;

            var mapGenSettings = DynamicPopulationUtils.GetSettings(objID);
            for (var x = 0; x < sizeX; ++x)
            {
                for (var y = 0; y < sizeY; ++y)
                {
                    var type = terrainTypes[y, x];
                    var val = mapGenSettings.GetDensityMultiplier(type);
                    postprocResults[y, x] = val;
                }
            }
            return postprocResults;
        }
    }
}
