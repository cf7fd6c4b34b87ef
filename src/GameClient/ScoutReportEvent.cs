/*
 * Holds a "scouting_report" feed result: who scouted whom, the map, march, target rectangle and
 * time, plus scout details, an error code and metadata. ScoutDetails groups defenders, traps and
 * resources as long-to-long maps, each alongside a variance value, with totals for defenders and
 * traps. It also holds the city defense's current and max values and a long-to-float property map.
 */
using Turbine;

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameShared;
using UnityEngine;
using GameShared.Map;
using System.Runtime.CompilerServices;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("scouting_report")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ScoutReportEvent : FeedServiceClient.FeedEventData
    {
        [JsonProperty("scouter")]
        public Guid Scouter { get; private set; }

        [JsonProperty("target")]
        public Guid Target { get; private set; }

        [JsonProperty("map_id")]
        public Int64 MapID { get; private set; }

        [JsonProperty("march_id")]
        public Int64 MarchID { get; private set; }

        /// <summary>
        /// Parsed by MapRectIntegerJsonConverter, as in IncomingMarchEvent.TargetInfo.
        /// </summary>
        [JsonProperty("location")]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        public MapRect Location { get; private set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Details, ErrorCode and Metadata are plain fields without initializers, so each stays
        /// null when its key is missing from the payload.
        /// </summary>
        [JsonProperty("details")]
        public ScoutDetails Details;

        [JsonProperty("error_code")]
        public string ErrorCode;

        [JsonProperty("metadata")]
        public MetadataSet Metadata;

        public ScoutReportEvent()
        {
        }
    }

    /// <summary>
    /// Holds the current and max values read from the "city_defense" object inside ScoutDetails.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CityDefenseDetails
    {
        [JsonProperty("current")]
        public long Current;
        [JsonProperty("max")]
        public long Max;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ScoutDetails
    {
        /// <summary>
        /// Defenders, Traps and Resources have no initializers, so code that reads them must handle
        /// null when the payload omits the key.
        /// </summary>
        [JsonProperty("total_defenders")]
        public long TotalDefenders;
        [JsonProperty("defenders")]
        public Dictionary<long, long> Defenders;

        [JsonProperty("defender_variance")]
        public double DefenderVariance;

        [JsonProperty("total_traps")]
        public long TotalTraps;
        [JsonProperty("traps")]
        public Dictionary<long, long> Traps;

        [JsonProperty("trap_variance")]
        public double TrapVariance;

        [JsonProperty("resources")]
        public Dictionary<long, long> Resources;

        [JsonProperty("resource_variance")]
        public double ResourceVariance;

        [JsonProperty("city_defense")]
        public CityDefenseDetails CityDefense;

        [JsonProperty("properties")]
        public Dictionary<long, float> Properties;
    }

}
