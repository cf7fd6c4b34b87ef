/*
 * Holds one gathering result read from a feed payload: the gathering players, the node definition
 * and level, the map location and time, and each player's loot. Type returns the inherited
 * EventType to satisfy IMarchResult, and MarchId links the result to its march. With opt-in
 * serialization, only JsonProperty members map to payload keys.
 */
using Turbine;

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using GameShared;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("gathering")]
    [JsonObject(MemberSerialization.OptIn)]
    public class GatherEvent : FeedServiceClient.FeedEventData, IMarchResult
    {
        [JsonProperty("gatherers")]
        public List<Guid> Gatherers { get; private set; }

        [JsonProperty("node")]
        public GatherNodeDef GatherNode { get; private set; }

        [JsonProperty("location")]
        public Vector2 Location { get; private set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// The initializer means a payload without "items" leaves an empty dictionary rather than
        /// null.
        /// </summary>
        [JsonProperty("items")]
        // <player uuid, item list>
        public Dictionary<Guid, List<LootItem>> Loot = new Dictionary<Guid, List<LootItem>>(); 

        [JsonProperty("march_id")]
        public Int64 MarchId { get; private set; }

        public GatherEvent()
        {
        }

        // IMarchResult
        public string Type
        {
            get
            {
                return EventType;
            }
        }
    }

    // Subobject

    [JsonObject(MemberSerialization.OptIn)]
    public class GatherNodeDef
    {
        /// <summary>
        /// Filled only by deserialization of the "node" object, since the setters are private and
        /// the constructor assigns nothing.
        /// </summary>
        [JsonProperty("node_def")]
        public DataID NodeType { get; private set; }

        [JsonProperty("level")]
        public int NodeLevel { get; private set; }

        public GatherNodeDef()
        {
        }
    }   
}
