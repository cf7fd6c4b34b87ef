/*
 * Carries one player-title change read from the feed, with the new and old title definitions. Each
 * numeric field is turned into a DataID through DataIDService when it is set and read back from
 * that DataID. TitleID and OldTitleID therefore hold values only once those numbers have been
 * assigned, normally during Json.NET's opt-in deserialization.
 */
using System;
using FeedServiceClient;
using GameShared;
using Newtonsoft.Json;

namespace GameClient.SeatsOfPower.FeedEvents
{
    [FeedEventData("sop_changetitle")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SeatOfPowerTitleChanged : FeedEventData
    {
        public SeatOfPowerTitleChanged () {}

        [JsonProperty("title_def")]
        public Int64 NumericID
        {
            get
            {
                return TitleID.ID;
            }

            set
            {
                TitleID = DataIDService.Current.GetDataIDByID(value);
            }
        }

        [JsonProperty("old_title_def")]
        public Int64 OldNumericID
        {
            get
            {
                return OldTitleID.ID;
            }

            set
            {
                OldTitleID = DataIDService.Current.GetDataIDByID(value);
            }
        }

        public DataID TitleID { get; set; }
        public DataID OldTitleID { get; set; }
        
        [JsonProperty("player_id")]
        public Guid PlayerID { get; set; }

        /// <summary>
        /// Copied straight from the feed's user_action flag; this class does not act on it.
        /// </summary>
        [JsonProperty("user_action")]
        public bool UserAction { get; set; }

        [JsonProperty("timestamp")]
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime Timestamp { get; private set; }
    }
}
