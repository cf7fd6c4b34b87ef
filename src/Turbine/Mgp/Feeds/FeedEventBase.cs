/*
 * Holds the fields every feed event shares, filled in by Init from a raw event's created string
 * and the "type" entry of its data.
 */
namespace Turbine.Mgp.Feeds
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    public class FeedEventBase
    {
        public DateTime Created { get; private set; }

        public string EventType { get; private set; }

        protected internal virtual void Init(FeedResult.RawFeedEvent raw)
        {
            // An empty or missing created string leaves Created at DateTime.MinValue.
            if(string.IsNullOrEmpty(raw.Created) == false)
            {
                Created = DateTime.Parse(raw.Created);
            }

            EventType = raw.data["type"].ToString();
        }
    }
}
