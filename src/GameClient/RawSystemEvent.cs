/*
 * Carries a raw alert feed event whose message, title and message_type text are read from JSON.
 */
using Turbine;

using System;
using Newtonsoft.Json;
using UnityEngine;
using GameShared;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("raw_alert")]
    [JsonObject(MemberSerialization.OptIn)]
    public class RawSystemEvent : FeedServiceClient.FeedEventData
    {       

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message_type")]
        public string type { get; set; }

        public RawSystemEvent()
        {
        }

        /// <summary>
        /// Type returns the inherited EventType, not the deserialized message_type value, which is
        /// reachable only through the lower-case type property.
        /// </summary>
        public string Type
        {
            get
            {
                return EventType;
            }
        }
    }
}
