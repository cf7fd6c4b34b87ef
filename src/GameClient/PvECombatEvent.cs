/*
 * Holds the outcome of a fight between the attacking players and an NPC of a given definition and
 * level. It records whether the fight was won, the map, location and time, and each player's troop
 * results, experience and loot. Type returns the inherited EventType for IMarchResult, and MarchId
 * ties the result to its march.
 */
using Turbine;

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using GameShared;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("combat_pve")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PvECombatEvent : FeedServiceClient.FeedEventData, IMarchResult
    {
        [JsonProperty("attacker")]
        public List<Guid> Attacker { get; private set; }
        
        [JsonProperty("npc")]
        public DataID NPC { get; private set; }

        [JsonProperty("level")]
        public int Level { get; private set; }

        [JsonProperty("victory")]
        public bool Victory { get; private set; }

        [JsonProperty("map_id")]
        public Int64 MapID { get; private set; }

        [JsonProperty("location")]
        public Vector2 Location { get; private set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }
        
        /// <summary>
        /// Initialized to an empty dictionary, so a payload without "details" leaves it empty
        /// rather than null; the same holds for Experience and Loot below.
        /// </summary>
        [JsonProperty("details")]
        // <player uuid, <troop def, numbers>>
        public Dictionary<Guid, Dictionary<DataID, CombatResolvedTroopDetails>> Details = new Dictionary<Guid, Dictionary<DataID, CombatResolvedTroopDetails>>();

        /// <summary>
        /// Here experience is keyed by a string type with a long quantity, whereas PvPCombatEvent
        /// uses a list of MarchEventXPInfo for each player.
        /// </summary>
        [JsonProperty("xp")]
        // <player uuid, <type, qty>>
        public Dictionary<Guid, Dictionary<string, long>> Experience = new Dictionary<Guid, Dictionary<string, long>>();

        [JsonProperty("loot")]
        // <player uuid, item list>
        public Dictionary<Guid, List<LootItem>> Loot = new Dictionary<Guid, List<LootItem>>(); 

        [JsonProperty("march_id")]
        public Int64 MarchId { get; private set; }

        public PvECombatEvent()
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
