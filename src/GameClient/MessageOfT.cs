using System;
using FeedServiceClient;

namespace GameClient
{
    /// <summary>
    /// A message made from one feed event: its text is worked out from the event by UpdateMessage,
    /// once when the message is made and again whenever the event is updated.
    /// </summary>
    public abstract class Message<T> : Message, IMessage where T : FeedEventData
    {
        public event EventHandler MessageUpdated;

        protected Message(T eventData)
            : base(eventData)
        {
            UpdateMessage();
            if (eventData != null)
            {
                eventData.Updated += EventData_Updated;
            }
        }

        public T EventData
        {
            get { return (T)FeedEventData; }
        }

        protected abstract void UpdateMessage();

        private void EventData_Updated(object sender, EventArgs e)
        {
            UpdateMessage();
            MessageUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
