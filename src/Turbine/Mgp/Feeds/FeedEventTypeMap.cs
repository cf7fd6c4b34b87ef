/*
 * Maps feed event type strings to FeedEventBase subclasses, the same dictionary shape that
 * FeedResult takes.
 */
namespace Turbine.Mgp.Feeds
{
    using System;
    using System.Collections.Generic;
    
    public class FeedEventTypeMap
    {
        protected internal Dictionary<string, Type> map = new Dictionary<string, Type>();

        public FeedEventTypeMap()
        {
        }

        void Add<EventType>(string type)
            where EventType : FeedEventBase
        {
            // Dictionary.Add throws if the type string is already present.
            map.Add(type, typeof(EventType));
        }
    }
}
