/*
 * Describes one map layer's stored form: which layer it is, where its files live, how chunk file
 * names are built, and the layer's coordinate bounds and chunk dimensions. All of it is read from
 * JSON through opt-in properties with private setters.
 */
using Newtonsoft.Json;

namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapLayerMetadata
    {
        [JsonProperty]
        public MapLayerType LayerType { get; private set; }

        [JsonProperty]
        public string LayerFilepath { get; private set; }

        [JsonProperty]
        public string ChunkFilenamePrefix { get; private set; }

        [JsonProperty]
        public string ChunkFilenameExtension { get; private set; }

        [JsonProperty]
        public MapCoord MaxCoords { get; private set; }

        [JsonProperty]
        public MapCoord ChunkSize { get; private set; }

        /// <summary>
        /// Json.NET uses this empty constructor and then fills the private setters from the
        /// JsonProperty members.
        /// </summary>
        public MapLayerMetadata() { }

        public MapLayerMetadata(MapLayerType layerType, MapCoord maxCoords, MapCoord chunkSize, string layerFilepath, string chunkFilenamePrefix, string chunkFilenameExtension)
        {
            LayerType = layerType;
            MaxCoords = maxCoords;
            ChunkSize = chunkSize;
            LayerFilepath = layerFilepath;
            ChunkFilenamePrefix = chunkFilenamePrefix;
            ChunkFilenameExtension = chunkFilenameExtension;

        }
    }
}
