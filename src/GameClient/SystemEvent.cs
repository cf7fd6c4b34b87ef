/*
 * Holds an "alert" feed message with a title, text and message type; unlike the other events here,
 * its setters are public.
 */
using Turbine;

using System;
using Newtonsoft.Json;
using UnityEngine;
using GameShared;

namespace GameClient
{
    [FeedServiceClient.FeedEventData("alert")]
    [JsonObject(MemberSerialization.OptIn)]
    public class SystemEvent : FeedServiceClient.FeedEventData
    {       

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The lowercase type holds the payload's "message_type", while Type below returns the
        /// inherited EventType; the two names differ only by case.
        /// </summary>
        [JsonProperty("message_type")]
        public string type { get; set; }

        public SystemEvent()
        {
        }

        public string Type
        {
            get
            {
                return EventType;
            }
        }
    }
}
