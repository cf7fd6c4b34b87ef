/*
 * Serializable lookup table of NodeTypeFilter entries with no behavior beyond its base.
 */
namespace GameShared.Map {
    using Newtonsoft.Json;
    
    
    [JsonObject(MemberSerialization=MemberSerialization.OptIn)]
    public class NodeTypeFilterTable : StaticDataObjectTable<NodeTypeFilter> {
    }
}
