/*
 * Describes a march heading toward the player. It is filled either from a "march_incoming" feed
 * payload through the parameterless constructor, or from a scouting service march through the
 * second constructor. The nested TargetInfo struct bundles the destination rectangle and node id.
 * ToString builds a one-line summary from the march type, owner, target position and timestamp.
 */
using System;
using Turbine;
using Newtonsoft.Json;
using UnityEngine;
using GameShared;
using GameShared.Player;
using GameShared.Map;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("march_incoming")]
    [JsonObject(MemberSerialization.OptIn)]
    public class IncomingMarchEvent: FeedServiceClient.FeedEventData
    {
        [JsonObject(MemberSerialization.OptIn)]
        public struct TargetInfo
        {
            [JsonProperty("location")]
            [JsonConverter(typeof(MapRectIntegerJsonConverter))]
            public MapRect Location { get; set; }

            [JsonProperty("node_id")]
            public Int64 NodeId { get; set; }
        }

        [JsonProperty("march_type")]
        public string MarchType { get; private set; }

        [JsonProperty("march_id")]
        public Int64 MarchId { get; private set; }

        [JsonProperty("map_id")]
        public Int64 MapId { get; private set; }

        [JsonProperty("owner_id")]
        public string OwnerID { get; private set; }

       [JsonProperty("target")]
       public TargetInfo Target { get; private set; }

       /// <summary>
       /// Unlike the other feed events, no DateTimeConverter is attached here, so Newtonsoft's
       /// default date parsing applies.
       /// </summary>
       [JsonProperty("timestamp")]
       public DateTime Timestamp { get; private set; }

       [JsonProperty("metadata")]
       public PlayerMetadata Metadata { get; private set; }

        public IncomingMarchEvent()
        {            
        }

        /// <summary>
        /// Builds the event from a scouting march without a feed payload. MapId and Timestamp stay
        /// at their defaults, and NodeId stays 0 when the march has no destination node.
        /// </summary>
        public IncomingMarchEvent(ScoutingServiceClient.IncomingMarch march, PlayerMetadata metadata)
        {
            this.MarchType = march.MarchType;
            this.MarchId = march.ID;
            this.OwnerID = march.OwnerID;
            
            // The struct is filled as a local and then assigned whole, because Target is a
            // property that returns a copy, so setting Target.NodeId directly would not compile.
            TargetInfo info = new TargetInfo();
            info.Location = march.Destination;
            if (march.DestinationNodeId.HasValue)
            {
                info.NodeId = march.DestinationNodeId.Value;
            }
            this.Target = info;

            this.Metadata = metadata;
        }

        /// <summary>
        /// For example, MarchType "attack", OwnerID "p1" and a location at X 10, Y 20 give
        /// "IncomingMarchEvent of type attack, attacker p1, location (10, 20) at time " followed by
        /// Timestamp's default string.
        /// </summary>
        public override String ToString()
        {
            // Target is a struct, so reading Target.Location here cannot throw a null reference.
            return String.Format("IncomingMarchEvent of type {0}, attacker {1}, location ({2}, {3}) at time {4}", MarchType, OwnerID, Target.Location.X, Target.Location.Y, Timestamp);
        }
    }
}
