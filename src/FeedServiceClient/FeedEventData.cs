using System;
using Newtonsoft.Json;

namespace FeedServiceClient
{
	/// <summary>
	/// Base feed event "information" object.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    public abstract class FeedEventData : EventArgs
	{
        /// <summary>
        /// True unless the raw event carried "has_more_data": true. Set during deserialization.
        /// </summary>
        internal bool LongDataReceived { get; set; }

		/// <summary>
		/// The feed ID associated with this event (from the outer structure of the event).
		/// </summary>
		internal Guid FeedID { get; set; }

        /// <summary>
        /// The sequential, positive id of this event. This can be used to
        /// retrieve backlog or current entries.
        /// </summary>
        public long Id
        {
            // Taken from the outer "event_id" and read as an int. It stays 0 when the field is
            // absent.
            get;
            internal set;
        }

        /// <summary>
        /// The time that this feed event was originally created. This might differ
        /// from the feed event time in outer reporting.
        /// </summary>
        public DateTime Created
        {
            // Taken from the outer "created" field, or the current UTC time when it is missing.
            get;
            internal set;
        }

		/// <summary>
		/// The actual event type.
		/// </summary>
        [JsonProperty("type")]
        public virtual string EventType
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Raised through NotifyUpdated, after the event has been dispatched.
        /// </summary>
        public event EventHandler Updated;

        internal void NotifyUpdated()
        {
            OnUpdated(EventArgs.Empty);
        }

        protected virtual void OnUpdated(EventArgs e)
        {
            // The delegate is copied first so that a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var h = Updated ;
            if (h != null)
            {
                h(this, e);
            }
        }
	}
}
