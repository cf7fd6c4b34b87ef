/*
 * Extends FeedResult with typed metadata. The JSON "metadata" object is kept raw and is turned
 * into a MetadataType when Metadata is read. If no metadata is present, the getter returns a
 * default-constructed instance.
 */
namespace Turbine.Mgp.Feeds
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [JsonObject(MemberSerialization.OptIn)]
    public class FeedResult<MetadataType> : FeedResult
        where MetadataType: new()
    {
        /// <summary>
        /// The raw JObject to be deserialized into a MetadataType when
        /// the Metadata property is accessed.
        /// </summary>
        [JsonProperty("metadata")]
        JObject rawMetadata;

        /// <summary>
        /// The new() constraint allows this default, so Metadata is not null when no metadata was
        /// sent.
        /// </summary>
        MetadataType metadata = new MetadataType();

        public FeedResult(Dictionary<string, Type> eventTypeMap) : base(eventTypeMap)
        {
        }

        public MetadataType Metadata
        {
            get
            {
                if(rawMetadata != null)
                {
                    // This runs on every read because rawMetadata is never cleared. The stored
                    // field only decides the result when rawMetadata is null or deserializes to
                    // null.
                    var metadata = JsonConvert.DeserializeObject<MetadataType>(rawMetadata.ToString());

                    if(metadata != null)
                    {
                        // cache it
                        this.metadata = metadata;
                    }
                }

                return metadata;
            }

            private set
            {

            }
        }
    }
}
