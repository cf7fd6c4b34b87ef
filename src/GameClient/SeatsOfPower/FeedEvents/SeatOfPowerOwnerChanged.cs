/*
 * Carries one seat-ownership change read from the feed. Json.NET fills only the properties marked
 * JsonProperty. Setting the numeric node_def looks up SeatID through DataIDService, and reading it
 * back returns that DataID's ID, so the rest of the client works with SeatID. Owner and allegiance
 * appear both before and after the change, which lets listeners tell captures from losses.
 */
using System;
using FeedServiceClient;
using GameShared;
using GameShared.Map;
using Newtonsoft.Json;
using UnityEngine;

namespace GameClient.SeatsOfPower.FeedEvents
{
    [FeedEventData("sop_changeowner")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SeatOfPowerOwnerChanged : FeedEventData
    {
        [JsonProperty("metadata")]
        public MetadataSet MetaData;

        public SeatOfPowerOwnerChanged() { }

        [JsonProperty("node_def")]
        public Int64 NumericID
        {
            get
            {
                return SeatID.ID;
            }

            set
            {
                SeatID = DataIDService.Current.GetDataIDByID(value);
            }
        }

        /// <summary>
        /// Not serialized itself: it is set through NumericID during deserialization, or assigned
        /// directly.
        /// </summary>
        public DataID SeatID { get; set; }

        [JsonProperty("owner_id")]
        public Guid Owner { get; set; }

        [JsonProperty("combat")]
        public bool Combat { get; set; }

        [JsonProperty("bubble_expires")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime BubbleExpires { get; set; }

        [JsonProperty("previous_owner_id")]
        public Guid PreviousOwner { get; set; }

        [JsonProperty("allegiance_id")]
        public Guid Allegiance { get; set; }

        [JsonProperty("previous_allegiance_id")]
        public Guid PreviousAllegiance { get; set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }
    }
}
