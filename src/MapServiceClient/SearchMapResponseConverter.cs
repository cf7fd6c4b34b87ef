/*
 * Reads a map search response by sorting each node into a typed list based on its definition id.
 * ReadJson loads the whole object, reads each node's node_def, and then deserializes that same
 * node again as the matching node class. It checks the player castle and camp ids first, then the
 * monster, seat-of-power and resource tables. Nodes matching none of these are logged and kept as
 * unknown nodes rather than dropped. The converter only reads, so the serializer never calls its
 * writer.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Combat;
using GameShared.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using Turbine.Diagnostics;
using Turbine.Logging;

namespace MapServiceClient
{
    public class SearchMapResponseConverter : JsonConverter
    {
        const string StaticDataVersionKey = "static_data_version";
        const string NodesKey = "nodes";
        const string NodeDefKey = "node_def";
        const string MetadataKey = "metadata";

        /// <summary>
        /// Static and shared by all instances: the first constructor that finds it null asks the
        /// profiler for a region id, and later instances reuse that id.
        /// </summary>
        static ProfileRegionId deserializeRegion;

        private static ILogger Log = LogManager.GetLogger<SearchMapResponseConverter>();

        public SearchMapResponseConverter()
        {
            IMapProfiler profiler = ServiceProvider.Current.GetService<IMapProfiler>();

            if (deserializeRegion == null)
            {
                deserializeRegion = profiler.CreateIDIfProfiling<SearchMapResponseConverter>("Map.Search.Deserialize");
            }
        }

        public override bool CanConvert(System.Type objectType)
        {
            // IsAssignableFrom also accepts types derived from SearchMapResponse.
            return typeof(SearchMapResponse).IsAssignableFrom(objectType);
        }

        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return false; } }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            IMapProfiler profiler = ServiceProvider.Current.GetService<IMapProfiler>();

            // Wraps the whole parse, so the profiled time covers loading, classification and
            // metadata.
            using (profiler.CaptureIfProfiling(deserializeRegion))
            {
                // Buffers the entire JSON object so each node_def can be inspected before a node
                // type is chosen.
                JObject jss = JObject.Load(reader);
                List<PlayerKeepNode> playerNodes = new List<PlayerKeepNode>();
                List<PlayerCampNode> playerCamps = new List<PlayerCampNode>();
                List<MonsterCampNode> monsterCamps = new List<MonsterCampNode>();
                List<SeatOfPowerNode> seatsOfPower = new List<SeatOfPowerNode>();
                List<ResourceNode> resourceNodes = new List<ResourceNode>();
                // All six lists exist even when empty, so an empty nodes array yields empty,
                // non-null lists.
                List<UnknownNode> unknownNodes = new List<UnknownNode>();

                MetadataSet metadataSet = null;

                // The static tables are looked up once per call, not once per node.
                var monstersTable = StaticDataProvider.Get<MonstersTable>();
                var seatOfPowerTable = StaticDataProvider.Get<SeatOfPowerTable>();
                var resourceTable = StaticDataProvider.Get<ResourcesSharedDataTable>();

                // Requires a nodes key: if it is missing, the indexer returns null and the foreach
                // throws.
                foreach (JToken sourceNode in jss[NodesKey])
                {
                    // Only node_def is read here; the full node is read below once its kind is
                    // known.
                    DataID nodeDid = serializer.Deserialize<DataID>(sourceNode[NodeDefKey].CreateReader());

                    if (nodeDid == ReservedDataID.PlayerCastle)
                    {
                        PlayerKeepNode node = serializer.Deserialize<PlayerKeepNode>(sourceNode.CreateReader());
                        playerNodes.Add(node);
                    }
                    else if (nodeDid == ReservedDataID.PlayerCamp)
                    {
                        PlayerCampNode node = serializer.Deserialize<PlayerCampNode>(sourceNode.CreateReader());
                        playerCamps.Add(node);
                    }
                    else if (monstersTable.TryGet(nodeDid, out PvEMonsterDef _))
                    {
                        MonsterCampNode node = serializer.Deserialize<MonsterCampNode>(sourceNode.CreateReader());
                        monsterCamps.Add(node);
                    }
                    else if (seatOfPowerTable.TryGet(nodeDid, out SeatOfPowerMetadata _))
                    {
                        SeatOfPowerNode node = serializer.Deserialize<SeatOfPowerNode>(sourceNode.CreateReader());
                        seatsOfPower.Add(node);
                    }
                    else if (resourceTable.TryGet(nodeDid, out ResourceSharedData _))
                    {
                        ResourceNode node = serializer.Deserialize<ResourceNode>(sourceNode.CreateReader());
                        resourceNodes.Add(node);
                    }
                    else
                    {
                        // Logs one warning per unrecognized node, so a response with many such
                        // nodes logs many lines.
                        Log.Warn("Unexpected node definition {0}", nodeDid);

                        var node = serializer.Deserialize<UnknownNode>(sourceNode.CreateReader());
                        unknownNodes.Add(node);
                    }
                }

                // Read after all nodes; the metadata key is required in the same way as nodes.
                metadataSet = serializer.Deserialize<MetadataSet>(jss[MetadataKey].CreateReader());

                return new SearchMapResponse
                {
                    PlayerNodes = playerNodes,
                    PlayerCamps = playerCamps,
                    MonsterCamps = monsterCamps,
                    SeatsOfPower = seatsOfPower,
                    ResourceNodes = resourceNodes,
                    UnknownNodes = unknownNodes,
                    metadata = metadataSet,
                };
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not reached during normal serialization because CanWrite returns false.
            throw new System.NotSupportedException();
        }
    }
}
