/*
 * Holds a "scouting_target" feed event that names the scouting player and the target player by
 * Guid, with a time parsed through DateTimeConverter and a metadata set that stays null when
 * omitted.
 */
using Turbine;

using System;
using Newtonsoft.Json;
using GameShared;
using GameShared.Map;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("scouting_target")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ScoutingTargetEvent : FeedServiceClient.FeedEventData
    {
        [JsonProperty("scouter")]
        public Guid Scouter { get; private set; }

        [JsonProperty("target")]
        public Guid Target { get; private set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }

        [JsonProperty("metadata")]
        public MetadataSet Metadata;

        public ScoutingTargetEvent()
        {

        }
    }
}
