/*
 * Holds the outcome of a player-versus-player fight: the attacking and defending player lists,
 * victory, map, location and time, and each player's troop results, experience and loot. It also
 * records the defender's wall health before and after the fight. MarchEventXPInfo pairs an
 * experience definition with a quantity. Attacker and defender properties arrive as untyped
 * Hashtables, and Type returns the inherited EventType for IMarchResult.
 */
using Turbine;

using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using GameShared;
using GameShared.Map;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("combat_pvp")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PvPCombatEvent : FeedServiceClient.FeedEventData, IMarchResult
    {
        [JsonProperty("attacker")]
        public List<Guid> Attacker { get; private set; }
        [JsonProperty("defender")]
        public List<Guid> Defender { get; private set; }

        [JsonProperty("map_id")]
        public Int64 MapID { get; private set; }

        [JsonProperty("victory")]
        public bool Victory { get; private set; }

        [JsonProperty("location")]
        public Vector2 Location { get; private set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }
        
        /// <summary>
        /// Hashtable keeps these properties untyped, so each value comes back as object and callers
        /// must cast what they read.
        /// </summary>
        [JsonProperty("attacker_properties")]
        public Hashtable AttackerProperties { get; private set; }

        [JsonProperty("defender_properties")]
        public Hashtable DefenderProperties { get; private set; }

        /// <summary>
        /// A public field with no initializer, so it is null when the payload omits "metadata".
        /// </summary>
        [JsonProperty("metadata")]
        public MetadataSet Metadata;

        [JsonProperty("details")]
        // <player uuid, <troop def, numbers>>
        public Dictionary<Guid, Dictionary<DataID, CombatResolvedTroopDetails>> Details = new Dictionary<Guid, Dictionary<DataID, CombatResolvedTroopDetails>>();

        /// <summary>
        /// Each player's entry is a list of MarchEventXPInfo objects, each holding an XpDef and a
        /// Quantity, rather than the string-to-long map that PvECombatEvent uses.
        /// </summary>
        [JsonProperty("xp")]
        // <player uuid, <type, qty>>
        public Dictionary<Guid, List<MarchEventXPInfo>> Experience = new Dictionary<Guid, List<MarchEventXPInfo>>();

        [JsonProperty("loot")]
        // <player uuid, item list>
        public Dictionary<Guid, List<LootItem>> Loot = new Dictionary<Guid, List<LootItem>>(); 

        [JsonProperty("march_id")]
        public Int64 MarchId { get; private set; }

        /// <summary>
        /// Wall health before and after the fight, both floats.
        /// </summary>
        [JsonProperty("old_wall_health")]
        public float WallHealthOld { get; private set; }
        [JsonProperty("new_wall_health")]
        public float WallHealthNew { get; private set; }

        public PvPCombatEvent()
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
    public class MarchEventXPInfo
    {
        /// <summary>
        /// Set only by deserialization, since the setters are private and the constructor assigns
        /// nothing.
        /// </summary>
        [JsonProperty("xp_def")]
        public DataID XpDef {get; private set;}

        [JsonProperty("quantity")]
        public int Quantity { get; private set; }

        public MarchEventXPInfo()
        {
        }
    }    
}
