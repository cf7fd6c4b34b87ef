namespace Turbine.Mgp.Feeds
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Logging;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A result from the GetFeed call, containing a set of events.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FeedResult
    {
        /// <subclass>
        /// Stores fields for each feed event in the feed results, will
        /// turn into an actual event when accessing the Event enumerator,
        /// determining event type based on the type field in the data
        /// and matching that to known event types
        /// </subclass>
        [JsonObject(MemberSerialization.OptIn)]
        public class RawFeedEvent
        {
            /// <summary>
            /// The event payload is kept untyped until Events resolves it to a concrete class.
            /// </summary>
            [JsonProperty("data")]
            protected internal JObject data;

            [JsonProperty("created")]
            public string Created { get; private set; }
        }

        /// <summary>
        /// This is left null by the private constructor, so Events would throw on a non-empty feed
        /// in that case.
        /// </summary>
        Dictionary<string, Type> EventTypeMap { get; }

        /// <summary>
        /// Constructs a result that resolves events through the given type map.
        /// </summary>
        public FeedResult(Dictionary<string, Type> eventTypeMap)
        {
            EventTypeMap = eventTypeMap;
        }

        /// <summary>
        /// This gives Newtonsoft a constructor to use when deserializing without a type map.
        /// </summary>
        FeedResult()
        {
        }

        static ILogger Logger = LogManager.GetLogger<FeedResult>();
        List<FeedEventBase> events;

        /// <summary>
        /// A representation of all feed events that can be iterated through.
        /// </summary>
        public IEnumerable<FeedEventBase> Events
        {
            get
            {
                // return cached version if it exists
                if(events != null)
                {
                    return events;
                }

                // return a blank enumerable if there is no result
                if(rawEvents.Count == 0)
                {
                    return Enumerable.Empty<FeedEventBase>();
                }

                events = new List<FeedEventBase>();

                foreach(var raw in rawEvents)
                {
                    FeedEventBase feedEvent = null;
                    // This throws if an event lacks "type", and that stops the whole enumeration.
                    var type = raw.data["type"].ToString();

                    // look up type of event by matching to defined event types
                    Type eventType = typeof(UnknownEvent);

                    if(EventTypeMap.ContainsKey(type))
                    {
                        // Any mapped type is used, but only a FeedEventBase subclass survives the
                        // cast below.
                        eventType = EventTypeMap[type];

                        // use Newtonsoft to try to populate the event based on our
                        // FeedEvent structure, since the match is apparently good
                        feedEvent = JsonConvert.DeserializeObject(raw.data.ToString(), eventType) as FeedEventBase;

                        if(feedEvent == null)
                        {
                            Logger.Warn($"Failed to deserialize {type}.");
                        }
                    }

                    // if we didn't find a match, construct an Unknown event
                    if(feedEvent == null)
                    {
                        feedEvent = new UnknownEvent();
                    }

                    // let it populate itself
                    feedEvent.Init(raw);

                    events.Add(feedEvent);
                }

                return events;
            }
        }

        /// <summary>
        /// The set of raw, non-strongly-typed events.
        /// </summary>
        [JsonProperty("events")]
        List<RawFeedEvent> rawEvents = new List<RawFeedEvent>();

        /// <summary>
        /// The last feed event id that was seen in this result set.
        /// </summary>
        [JsonProperty("last_seen_id")]
        public int LastSeenId { get; private set; }
    }
}
