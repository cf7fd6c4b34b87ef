/*
 * Holds a "combat_shield" feed result: the attacking players set against a single defending
 * player, with the map, location, time, metadata and march id. It carries no troop details,
 * experience or loot. Type returns the inherited EventType for IMarchResult.
 */
using Turbine;

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using FeedServiceClient;
using GameShared;
using GameShared.Map;

namespace GameClient
{
    [FeedEventData("combat_shield")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PvPShieldedEvent : FeedServiceClient.FeedEventData, IMarchResult
    {
        [JsonProperty("attacker")]
        public List<Guid> Attacker { get; private set; }
        /// <summary>
        /// A single Guid, unlike PvPCombatEvent, where Defender is a list.
        /// </summary>
        [JsonProperty("defender")]
        public Guid Defender { get; private set; }

        [JsonProperty("map_id")]
        public Int64 MapID { get; private set; }

        [JsonProperty("location")]
        public Vector2 Location { get; private set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Has no initializer, so it is null when "metadata" is absent.
        /// </summary>
        [JsonProperty("metadata")]
        public MetadataSet Metadata;

        [JsonProperty("march_id")]
        public Int64 MarchId { get; private set; }

        public PvPShieldedEvent()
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
}
