/*
 * Serializable lookup table of NodeTypeMetadata entries that adds nothing to its base.
 */
namespace GameShared.Map {
    using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    public class NodeTypeMetadataTable : StaticDataObjectTable<NodeTypeMetadata> {
    }
}
