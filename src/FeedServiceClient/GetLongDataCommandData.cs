/*
 * Request payload for get_longdata, naming one event by its feed ID and event ID. Both are marked
 * required, and the event ID is written through ToStringConverter.
 */
using System;
using GameShared;
using Newtonsoft.Json;

namespace FeedServiceClient
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    internal class GetLongDataCommandData
    {
        [JsonProperty("feed_id", Required = Required.Always)]
        public Guid FeedID
        {
            get;
            set;
        }

        [JsonProperty("event_id", Required = Required.Always)]
        [JsonConverter(typeof(ToStringConverter<long>))]
        public long EventID
        {
            get;
            set;
        }
    }
}
