using System;
using Newtonsoft.Json;

namespace FeedServiceClient
{
    /// <summary>
    /// Command to unsubscribe all player account feeds associated with the given feed ID.
    /// 
    /// N.B. if multiple clients share one websocket this unsubscribes all of them.
    /// </summary>
    public class UnsubscribeCommandData
    {
        /// <summary>
        /// The client's feed_id.
        /// </summary>
        [JsonProperty("feed_id")]
        public Guid FeedID;

        /// <summary>
        /// Comma separated list of feed categories from which to unsubscribe.
        /// </summary>
        [JsonProperty("categories")]
        public string Categories;
    }
}
