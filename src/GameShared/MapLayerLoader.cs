/*
 * Creates a map layer for the requested type and starts loading it, returning false with a null
 * promise for any type it cannot build; only Poi is handled. A Poi layer takes its metadata from
 * the static data table and reads one file under folderPath into an R-tree of map objects.
 */
using GameShared.Map;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
namespace GameShared
{
    public static class MapLayerLoader
    {
        public static bool TryLoadMapLayer(MapLayerType type, out IPromise<IMapLayer> loadPromise, string folderPath = "")
        {
            switch (type)
            {
                case MapLayerType.Poi:
                {
                    var mapLayerTable = StaticDataProvider.Get<MapLayerMetadataTable>();
                    var metadata = mapLayerTable.GetLayerMetadata<MapLayerMetadata>(type);

                    IMapLayer layer = new PoiMapLayer(
                        layerMetadata: metadata,
                        inputLocator: new SingleFileInputLocator(folderPath, metadata.LayerFilepath, metadata.ChunkFilenameExtension),
                        deserializer: new CompactJsonDeserializer<RStarTree<IMapObject>>(),
                        scheduler: ImmediateTaskScheduler.Instance);
                    // The promise resolves to the layer itself once its whole extent has loaded.
                    loadPromise = layer.LoadDeferred(layer.Extents).Then(() => layer);
                    return true;
                }
                default:
                    loadPromise = null;
                    return false;
            }
        }
    }
}
