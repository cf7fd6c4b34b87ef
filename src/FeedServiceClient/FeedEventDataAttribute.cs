using System;

namespace FeedServiceClient
{
    /// <summary>
    /// Support attribute class to denote a new feed event type based on the FeedEventData class.
    /// 
    /// These event types must be registered with the FeedEventDispatcher.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class)]
    
    public class FeedEventDataAttribute : Attribute
    {
        /// <summary>
        /// The event type this attribute class is intended to support.
        /// </summary>
        public string EventType { get; private set; }
        
        /// <summary>
        /// Stores the EventType for this attribute and class.
        /// </summary>
        /// <param name="eventType"></param>
        public FeedEventDataAttribute(string eventType)
        {
            // This string is the key in the dispatcher's handler map, so two types with the same
            // value cannot both be registered.
            EventType = eventType;
        }
    }
}
