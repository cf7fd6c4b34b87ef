using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using GameShared.Map;

namespace FeedServiceClient
{
    /// <summary>
    /// Feed request to aid with serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FeedSubscriptionRequest
    {
        /// <summary>
        /// The categories to which the request is subscribing.
        /// </summary>
        [JsonProperty("categories", Required=Required.Always)]
        public List<string> Categories { get; private set; }

        /// <summary>
        /// An ID used to associate responses with the client's request.
        /// </summary>
        [JsonProperty("command_id", Required=Required.Always)]
        public Guid CommandID { get; private set; }

        /// <summary>
        /// Optional information for subscribing to the player's current location,
        /// if any. This is only for map updates.
        /// </summary>
        [JsonProperty("location", NullValueHandling=NullValueHandling.Ignore)]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        public MapRect? Location { get; private set; }

        /// <summary>
        /// Create a new feed subscription request.
        /// </summary>
        /// <param name="commandID">The command response ID.</param>
        /// <param name="categories">The valid categories.</param>
        /// <param name="location">The optional location updating information.</param>
        public FeedSubscriptionRequest(Guid commandID, List<string> categories, MapRect? location = null)
        {
            CommandID = commandID;
            // The list is stored by reference, so changing it later changes what gets serialized.
            // Required.Always makes serialization throw when it is null.
            Categories = categories;
            // Null leaves "location" out of the JSON entirely. A value is written by
            // MapRectIntegerJsonConverter.
            Location = location;
        }
    }
}
