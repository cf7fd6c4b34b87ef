/*
 * Request body for the map feed subscription PUT, using opt-in JSON so only the three tagged
 * properties are written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using GameShared.Map;

namespace MapServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapFeedSubscriptionRequest
    {
        [JsonProperty("categories")]
        public List<string> Categories { get; private set; }
        [JsonProperty("command_id")]
        public Guid CommandID { get; private set; }
        [JsonProperty("location")]
        [JsonConverter(typeof(MapRectIntegerJsonConverter))]
        public MapRect Location { get; private set; }

        public MapFeedSubscriptionRequest(Guid commandID, List<string> categories, MapRect location)
        {
            this.CommandID = commandID;
            // The caller's list is stored by reference, so changes made to it before serialization
            // appear in the body.
            this.Categories = categories;
            this.Location = location;
        }
    }
}
