/*
 * Carries a message for a new player, with a subject and body read from the payload's "subject"
 * and "body" keys. Type exposes the inherited EventType in the same way as the march-result
 * events, but this class does not implement IMarchResult.
 */
using Turbine;

using System;
using Newtonsoft.Json;
using UnityEngine;
using FeedServiceClient;
using GameShared;

namespace GameClient
{
    [FeedEventData("new_player_message")]
    [JsonObject(MemberSerialization.OptIn)]
    public class NewPlayerEvent : FeedEventData
    {
        [JsonProperty("subject")]
        public string Subject { get; private set; }

        [JsonProperty("body")]
        public string Body { get; private set; }

        public NewPlayerEvent()
        {}

        /// <summary>
        /// Returns the static EventType inherited from FeedEventData.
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
