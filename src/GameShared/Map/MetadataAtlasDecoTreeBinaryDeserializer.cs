/*
 * A deco tree binary deserializer that takes its ID atlas from the Deco layer metadata in static
 * data, read once, at construction.
 */
using Newtonsoft.Json.Linq;

namespace GameShared.Map
{
    public class MetadataAtlasDecoTreeBinaryDeserializer : DecoTreeBinaryDeserializer
    {
        public MetadataAtlasDecoTreeBinaryDeserializer()
        {
            var metadataTable = StaticDataProvider.Get<MapLayerMetadataTable>();
            var decoMetadata = metadataTable.GetLayerMetadata<ByteAtlasMapLayerMetadata>(MapLayerType.Deco);

            idAtlas = decoMetadata.IDAtlas;
        }
    }
}
