using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine.Logging;

namespace FeedServiceClient
{
    /// <summary>
    /// Registration point for new feed event listeners and types.
    /// </summary>
    public class FeedEventDispatcher
    {
        static ILogger Log = LogManager.GetLogger<FeedEventDispatcher>();

        /// <summary>
        /// Helper type to assist with FeedEventData generated event dispatch
        /// support. Make agalgamated entries for different handler types while
        /// providing them with a common interface and hidden as an implementation.
        /// detail.
        /// </summary>
        interface IEventHandlerEntry
        {
            /// <summary>
            /// Add a fully typed event handler for a specific event type to this
            /// (amalgamating) event handler.
            /// </summary>
            /// <param name="handler">The event handler to add.</param>
            void AddHandler(Delegate handler);

            /// <summary>
            /// Remove a typed handler from the internal handler.
            /// </summary>
            /// <param name="handler">The event handler to remove.</param>
            void RemoveHandler(Delegate handler);

            /// <summary>
            /// Invoke an event on the internal handler. Handlers, if appropriate,
            /// should convert the event eventData JSON into a FeedEventData derived type.
            /// 
            /// Outside of feed event handlers, never calls this method.
            /// </summary>
            /// <param name="sender">A reference to the FeedEventDispatcher.</param>
            /// <param name="eventData">The raw JSON event eventData.</param>
            bool InvokeHandler(object sender, JToken eventData, out FeedEventData data);
        }

        /// <summary>
        /// One entry per event type string. It holds a combined delegate typed to TFeedEventData,
        /// so InvokeHandler deserializes to that type before calling the listeners.
        /// </summary>
        class FeedEventHandlerEntry<TFeedEventData> : IEventHandlerEntry
            where TFeedEventData : FeedEventData
        {
            private EventHandler<TFeedEventData> _handler = null;

            public void AddHandler(Delegate handler)
            {
                // This rejects a delegate of a different event data type. Without it, the "as"
                // cast would yield null and the add would silently do nothing.
                Turbine.Guard.Argument.IsAssignableTo<EventHandler<TFeedEventData>>(handler, "handler");
                _handler += handler as EventHandler<TFeedEventData>;
            }

            public void RemoveHandler(Delegate handler)
            {
                Turbine.Guard.Argument.IsAssignableTo<EventHandler<TFeedEventData>>(handler, "handler");
                _handler -= handler as EventHandler<TFeedEventData>;
            }

            public bool InvokeHandler(object sender, JToken feedEvent, out FeedEventData eventData)
            {
                eventData = null;
                // With no listeners the JSON is never deserialized, and the event counts as not
                // handled.
                if (_handler == null)
                {
                    return false;
                }

            
                /*
                 *  Common fields included across all event types metadata:
                 {
                    "feed_id": "fe20fa5f-a402-4953-a93b-8f22e327ce04",
                    "time": "2015-12-01T18:43:34Z",
                    "event_id": 636578,
                    "data": {
                                <event specific data>
                            }
                }
                */

                TFeedEventData data = DeserializeJsonToFeedEventData<TFeedEventData>(feedEvent);
                eventData = data;

                // The handlers run inside the dispatcher lock held by DispatchEvent, so a handler
                // that blocks on another thread using the dispatcher can deadlock.
                _handler(sender, data);
                return true;
            }
        }

        /// <summary>
        /// Turn a raw JSON feed event into the given feed event data type.
        /// </summary>
        /// <param name="feedEvent">The raw JSON feed event.</param>
        /// <returns>The deserialized feed event data.</returns>
        public static TFeedEventData DeserializeJsonToFeedEventData<TFeedEventData>(JToken feedEvent)
            where TFeedEventData : FeedEventData
        {
            JsonSerializer jsonSerializer = Turbine.ServiceProviderExtensions.GetRequiredService<JsonSerializer>(Turbine.ServiceProvider.Current);
            // The payload comes from the inner "data" object, while feed_id, event_id,
            // has_more_data and created are read from the outer token.
            TFeedEventData data = feedEvent["data"].ToObject<TFeedEventData>(jsonSerializer);

			// Some of this can be omitted in certain testing scenarios
            Guid feedId = new Guid(feedEvent["feed_id"].Value<string>());
            data.FeedID = feedId;
            
            // A value beyond the int range throws here, even though Id is a long.
            if (feedEvent["event_id"] != null)
                data.Id = feedEvent["event_id"].Value<int>();

            // A missing flag means the data is complete.
            if (feedEvent["has_more_data"] == null || !feedEvent["has_more_data"].Value<bool>())
                data.LongDataReceived = true;

            var createdToken = feedEvent["created"];
            if (createdToken != null)
            {
                data.Created = feedEvent["created"].ToObject<DateTime>();
            }
            else
            {
                // This falls back to the injected clock, so tests can control the time.
                data.Created = Turbine.ServiceProviderExtensions.GetService<Turbine.IDateTimeProvider>(Turbine.ServiceProvider.Current).UtcNow;
            }

            Turbine.Guard.State.IsNotNull(data, "Failed to turn eventData into {0}", typeof(TFeedEventData).Name);
            return data;
        }

        /// <summary>
        /// Accessor to all our event dispatch elements, allow thread-safe element creation and
        /// look up.
        /// </summary>
        Dictionary<string, IEventHandlerEntry> _eventHandlerMap;

        /// <summary>
        /// Constructor. Only fails in the event of allocation errors.
        /// </summary>
        public FeedEventDispatcher()
        {
            // The map is guarded by locking on itself. Every read and write except Dispose takes
            // that lock.
            _eventHandlerMap = new Dictionary<string, IEventHandlerEntry>();
        }

        private FeedEventDataAttribute GetFeedEventDataAttribute<TFeedEventData>()
        {
            FeedEventDataAttribute attribute = Turbine.TypeExtensions.GetCustomAttribute<FeedEventDataAttribute>(typeof(TFeedEventData), true);
            if (attribute == null)
            {
                // The attribute supplies the map key, so a type without it cannot be routed.
                throw new InvalidOperationException("Type TFeedEventData must have a FeedEventDataAttribute");
            }
            return attribute;
        }

        /// <summary>
        /// Register a new event data type. Event data type must be derived from FeedEventData and
        /// carry a FeedEventDataAttribute naming its JSON message type.
        /// </summary>
        public void RegisterEventType<TFeedEventData>()
            where TFeedEventData : FeedEventData
        {
            var attribute = GetFeedEventDataAttribute<TFeedEventData>();
            
            lock (_eventHandlerMap)
            {
                // Dictionary.Add throws if the same event type string is registered twice.
                _eventHandlerMap.Add(attribute.EventType, new FeedEventHandlerEntry<TFeedEventData>());
            }
        }

        public void RegisterEventType(string eventType)
        {
            lock (_eventHandlerMap)
            {
                // Untyped registration for string-keyed listeners. Events are handed over as base
                // FeedEventData, and deserialization will fail if that type cannot be created.
                _eventHandlerMap.Add(eventType, new FeedEventHandlerEntry<FeedEventData>());
            }
        }

        /// <summary>
        /// Do a fully typed lookup of an event handler via its message type.
        /// </summary>
        /// <typeparam name="TFeedEventData">The message type.</typeparam>
        IEventHandlerEntry GetHandler<TFeedEventData>()
            where TFeedEventData : FeedEventData
        {
            var attribute = GetFeedEventDataAttribute<TFeedEventData>();

            return GetHandler(attribute.EventType);
        }

        /// <summary>
        /// Do a fully typed lookup of an event handler via its event data type.
        /// </summary>
        /// <param name="eventType">The name of the JSON message type.</param>
        /// <returns>The event handler.</returns>
        IEventHandlerEntry GetHandler(string eventType)
        {
            IEventHandlerEntry value = null;
            // Callers must hold the _eventHandlerMap lock. This method does no locking itself.
            if (_eventHandlerMap.TryGetValue(eventType, out value))
            {
                Turbine.Guard.State.IsNotNull(value, "Null handler ended up in our event handler map");
                return value;
            }
            return null;
        }
        
        /// <summary>
        /// Is the handler registered in this event dispatcher instance?
        /// </summary>
        /// <typeparam name="TFeedEventData">The message type.</typeparam>
        /// <returns>Returns true if the event handler is already registered.</returns>
        public bool IsEventTypeRegistered<TFeedEventData>()
            where TFeedEventData : FeedEventData
        {
            lock (_eventHandlerMap)
            {
                var attribute = GetFeedEventDataAttribute<TFeedEventData>();
                return _eventHandlerMap.ContainsKey(attribute.EventType);
            }
        }

        /// <summary>
        /// Add an event handler to a given event handler.
        /// </summary>
        /// <typeparam name="TFeedEventData">The message type.</typeparam>
        /// <param name="handler">The typed event handler to add.</param>
        public void AddListener<TFeedEventData>(EventHandler<TFeedEventData> handler)
            where TFeedEventData : FeedEventData
        {
            Turbine.Guard.Argument.IsNotNull(handler, "handler");

            lock (_eventHandlerMap)
            {
                // A typed listener goes to the entry registered for the attribute's event type
                // string. The entry's own type check throws if that type string was registered for
                // a different data type.
                var entry = GetHandler<TFeedEventData>();
                if (entry != null)
                {                    
                    entry.AddHandler(handler);
                }
                else
                {
                    // Listeners can only attach after RegisterEventType, so register the type
                    // first.
                    throw new InvalidOperationException("Attempting to add a feed event listener for an unknown event type.");
                }
            }
        }

        /// <summary>
        /// Add an event handler to a given event handler.
        /// </summary>
        /// <param name="eventType">The name of the JSON message type.</param>
        /// <param name="handler">The typed event handler to add.</param>
        public void AddListener(string eventType, EventHandler<FeedEventData> handler)
        {
            Turbine.Guard.Argument.IsNotNullOrEmpty(eventType, "eventType");
            Turbine.Guard.Argument.IsNotNull(handler, "handler");

            lock (_eventHandlerMap)
            {
                var entry = GetHandler(eventType);
                if (entry != null)
                {
                    entry.AddHandler(handler);
                }
                else
                {
                    throw new InvalidOperationException("Attempting to add a feed event listener for an unknown event type.");
                }
            }
        }

        /// <summary>
        /// Remove an event handler to a given event handler.
        /// </summary>
        /// <typeparam name="TFeedEventData">The message type.</typeparam>
        /// <param name="handler">The typed event handler to remove.</param>
        public void RemoveListener<TFeedEventData>(EventHandler<TFeedEventData> handler)
            where TFeedEventData : FeedEventData
        {
            Turbine.Guard.Argument.IsNotNull(handler, "handler");

            lock (_eventHandlerMap)
            {
                var entry = GetHandler<TFeedEventData>();
                if (entry != null)
                {
                    entry.RemoveHandler(handler);                    
                }
                else
                {
                    // Removing a handler that was never added is a no-op, but removing one from an
                    // unregistered type throws.
                    throw new InvalidOperationException("Attempting to remove a feed event listener for an unknown event type.");
                }
            }
        }

        public void RemoveListener(string eventType, EventHandler<FeedEventData> handler)
        {
            Turbine.Guard.Argument.IsNotNull(handler, "handler");

            lock (_eventHandlerMap)
            {
                var entry = GetHandler(eventType);
                if (entry != null)
                {
                    entry.RemoveHandler(handler);
                }
                else
                {
                    throw new InvalidOperationException("Attempting to remove a feed event listener for an unknown event type.");
                }
            }
        }

        /// <summary>
        /// Dispatch a JSON-represented feed event to handlers.
        /// 
        /// {"feed_id": <feed_id>, "event": <FEED_EVENT_CONTENTS>} where FEED_EVENT_CONTENTS is {"data": {...}, "type": <event_message_type>, "created":"2015-11-18T23:26:00Z"}
        /// 
        /// Dispatch events to specific event handler types found in the event data type. If a registered 
        /// feed event has a "type" in the target data object -- that is considered the type of the message. If 
        /// the type is not registered, it will be dropped.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="feedEvent"></param>
        public bool DispatchEvent(object sender, JToken feedEvent, out FeedEventData data)
        {
            Turbine.Guard.Argument.IsNotNull(feedEvent, "feedEvent");

            // find the location of the data payload
            data = null;
            // This throws a NullReferenceException when "data" is absent. "type" is tried first
            // and "message_type" is the fallback.
            string eventType = (string)feedEvent["data"]["type"];
            
            if (String.IsNullOrEmpty(eventType))
            {
                eventType = (string)feedEvent["data"]["message_type"];
            }

            if(string.IsNullOrEmpty(eventType))
            {
                // Events without any type are logged and dropped, not thrown.
                Log.Warn("Malformed feed event: {0}", feedEvent.ToString(Formatting.Indented));
                return false;
            }

            lock (_eventHandlerMap)
            {
                var entry = GetHandler(eventType);
                if (entry != null)
                {
                    return entry.InvokeHandler(sender, feedEvent, out data);
                }
            }
            // An unregistered type is also dropped silently, with data left null.
            return false;
        }

        /// <summary>
        /// Cleanup pass to remove handlers.
        /// </summary>
        public void Dispose()
        {
            // This takes no lock, so it must not run concurrently with dispatch or registration.
            _eventHandlerMap.Clear();
        }
    }
}
