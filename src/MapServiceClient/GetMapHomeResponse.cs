/*
 * Top-level body of the map home GET: the map id plus the player's home node.
 */
using Newtonsoft.Json;
using System;
using GameShared;
using GameShared.Map;

namespace MapServiceClient
{
    // Serializable response 
    public class GetMapHomeResponse
    {
        [JsonProperty("map_id")]
        public long mapId;

        [JsonProperty("home")]
        public MapHome home;
    }
}
