/*
 * Holds shared map constants, the list of layer types counted as dynamic, and a lookup of typed
 * metadata for one layer.
 */
namespace GameShared.Map
{
    using System.Collections.Generic;

    public static class MapUtils
    {
        public const string TERRAIN_BUNDLE_ID = "terrain_chunks";

        public const string DECO_BUNDLE_ID = "deco_trees";

        public static readonly IEnumerable<MapLayerType> DynamicLayers = new List<MapLayerType>
            {
              MapLayerType.Camp,
              MapLayerType.Npc,
              MapLayerType.Player,
              MapLayerType.Poi,
              MapLayerType.Resource,
              MapLayerType.Unknown
            };

        public static T LoadLayerMetadata<T>(MapLayerType type) where T : MapLayerMetadata
        {
            // Fetches the metadata table from StaticDataProvider on every call, then asks it for
            // the entry of type T for the given layer.
            var metadataTable = StaticDataProvider.Get<MapLayerMetadataTable>();
            return metadataTable.GetLayerMetadata<T>(type);
        }
    }
}
