/*
 * Holds the parsed reply to a feed command. Opt-in serialization reads only the properties marked
 * JsonProperty from JSON. command_id, message and status_code must be present or deserialization
 * fails, while error_code may be missing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GameShared;

namespace FeedServiceClient
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CommandResponse
    {
        /// <summary>
        /// Holds the whole reply as a JSON token and is not bound by the serializer. Command
        /// handlers read payloads such as events or event.data from it.
        /// </summary>
        public JToken Raw
        {
            get;
            internal set;
        }

        [JsonProperty(PropertyName="command_id", Required=Required.Always)]
        public Guid CommandID
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName="message", Required=Required.Always)]
        public string Message
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName="status_code", Required=Required.Always)]
        public int StatusCode
        {
            get;
            private set;
        }

        /// <summary>
        /// FeedID, FeedName and Category are not read from JSON either. They keep their defaults
        /// unless code assigns them after parsing.
        /// </summary>
        public Guid FeedID
        {
            get;
            set;
        }

        public string FeedName
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }

        [JsonProperty(PropertyName="error_code")]
        public string ErrorCode
        {
            get;
            private set;
        }
    }
}
