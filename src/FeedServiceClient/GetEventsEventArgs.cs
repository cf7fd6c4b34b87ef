/*
 * Passes the category of a get_events batch to the GetEventsReceived and GetEventsCompleted
 * handlers on Subscriber. The value is set at construction and cannot change.
 */
using System;

namespace FeedServiceClient
{
    public class GetEventsEventArgs : EventArgs
    {
        private readonly string category;

        public GetEventsEventArgs(string category)
        {
            this.category = category;
        }

        public string Category
        {
            get
            {
                return category;
            }
        }
    }
}
