/*
 * Request payload for get_events. Opt-in serialization writes only the marked properties.
 * Properties with DefaultValueHandling.Ignore are left out while they hold their default value, so
 * a caller sets only the filters it needs.
 */
using System;
using GameShared;
using Newtonsoft.Json;

namespace FeedServiceClient
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class GetEventsCommandData
    {
        /// <summary>
        /// FeedID and FeedName have no ignore setting, so they are always written, even when unset.
        /// </summary>
        [JsonProperty("feed_id")]
        public Guid FeedID
        {
            get;
            set;
        }

        [JsonProperty("feed_name")]
        public string FeedName
        {
            get;
            set;
        }

        /// <summary>
        /// Zero counts as unset, so a LastSeenId of 0 is left out of the request. A non-zero value
        /// is written through ToStringConverter. LastNEvents and Limit follow the same rule.
        /// </summary>
        [JsonProperty("last_seen_id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(ToStringConverter<long>))]
        public long LastSeenId
        {
            get;
            set;
        }

        [JsonProperty("last_n_events", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(ToStringConverter<int>))]
        public int LastNEvents
        {
            get;
            set;
        }

        /// <summary>
        /// The default DateTime is DateTime.MinValue, so Since is sent only once a time has been
        /// assigned.
        /// </summary>
        [JsonProperty("since", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DateTime Since
        {
            get;
            set;
        }

        [JsonProperty("limit", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [JsonConverter(typeof(ToStringConverter<int>))]
        public int Limit
        {
            get;
            set;
        }

        /// <summary>
        /// A null category is left out of the request.
        /// </summary>
        [JsonProperty("category", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Category
        {
            get;
            set;
        }
    }
}
