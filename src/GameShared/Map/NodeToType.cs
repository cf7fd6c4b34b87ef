/*
 * Maps entries to a node type ID; the table adds three fixed type IDs, each fetched or created by
 * name when the table is constructed.
 */
using Newtonsoft.Json;



namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NodeToType : StaticDataObject
    {
        public NodeToType() { }

        [JsonProperty]
        [WorksheetField()]
        public DataID NodeType { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class NodeToTypeTable : StaticDataObjectTable<NodeToType>
    {
        public DataID FallbackValue = DataID.GetOrCreate("nodeType_terrain");
        public DataID Disabled = DataID.GetOrCreate("nodeType_disabled");
        public DataID Unknown = DataID.GetOrCreate("nodeType_unknown");
    }
}
