/*
 * Describes a map layer that also carries a byte-keyed DataID atlas, passing every other setting
 * to the base metadata and starting each instance with an empty ByteToDataIDAtlas.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ByteAtlasMapLayerMetadata : MapLayerMetadata
    {
        [JsonProperty]
        public IDataIDAtlas<byte> IDAtlas { get; private set; }

        public ByteAtlasMapLayerMetadata(MapLayerType layerType, MapCoord maxCoords, MapCoord chunkSize, string layerFilepath,
                                     string chunkFilenamePrefix, string chunkFilenameExtension)
            : base(layerType, maxCoords, chunkSize, layerFilepath, chunkFilenamePrefix, chunkFilenameExtension)
        {
            IDAtlas = new ByteToDataIDAtlas();
        }
    }
}
