/*
 * Holds the parameters for reading a feed: an endpoint, a feed id, the last seen id, a count of
 * recent events, a start time and a limit. Each value is stored through SealableObject's
 * SetProperty. This class has no JSON attributes, unlike the other request types. Clone copies all
 * six values through the protected copy constructor.
 */
namespace Turbine.Mgp.Feeds
{
    using System;
    using ComponentModel;
    using Json;
    using Newtonsoft.Json;

    public class GetFeedRequest : SealableObject, ICloneable
    {
        Uri endpoint;

        public Uri Endpoint
        {
            get => endpoint;
            set => SetProperty(ref endpoint, value);
        }

        /// <summary>
        /// Stays Guid.Empty until a feed id is set.
        /// </summary>
        Guid id;

        public Guid FeedID
        {
            get => id;
            set => SetProperty(ref id, value);
        }

        int lastSeenID;

        public int LastSeenID
        {
            get => lastSeenID;
            set => SetProperty(ref lastSeenID, value);
        }

        int lastNEvents;

        public int LastNEvents
        {
            get => lastNEvents;
            set => SetProperty(ref lastNEvents, value);
        }

        /// <summary>
        /// Defaults to DateTime.MinValue. The int fields in this class default to 0.
        /// </summary>
        DateTime since;

        public DateTime Since
        {
            get => since;
            set => SetProperty(ref since, value);
        }

        int limit;

        public int Limit
        {
            get => limit;
            set => SetProperty(ref limit, value);
        }


        public GetFeedRequest()
        {

        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copy"></param>
        protected GetFeedRequest(GetFeedRequest copy)
        {
            Turbine.Guard.Argument.IsNotNull(copy, nameof(copy));

            // Endpoint copies the Uri reference itself. The remaining five values are value types
            // and are copied outright.
            this.Endpoint = copy.Endpoint;
            this.FeedID = copy.FeedID;
            this.LastSeenID = copy.LastSeenID;
            this.LastNEvents = copy.LastNEvents;
            this.Since = copy.Since;
            this.Limit = copy.Limit;
        }

        /// <summary>
        /// For ICloneable interface.
        /// </summary>
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Returns a mutable copy.
        /// </summary>
        public virtual GetFeedRequest Clone() => new GetFeedRequest(this);
    }
}
