/*
 * Abstract base for feed messages. It wraps the source FeedEventData and exposes change-notifying
 * timestamp, subject, preview, icon, read-state and ID properties. Changes to Unread are
 * forwarded, with the message ID and the old and new values, to the OnReadStatusChanged delegate.
 * Subclasses supply PanelType and may override TriggerInventoryUpdates.
 */
using System;
using ServiceClients;
using Turbine;
using Turbine.ComponentModel;
using FeedServiceClient;

namespace GameClient
{
	public abstract class Message : NotificationObject
    {
        protected DateTime timestamp;
        protected string subject;
        protected string preview;
        protected string previewIcon;
        /// <summary>
        /// Messages start out unread.
        /// </summary>
        protected bool unread = true;
        protected FeedEventData feedEventData;
        protected long messageId;
        public OnReadMessageDelegate OnReadStatusChanged;
        public abstract PanelType PanelType { get; }

        public Message(FeedEventData eventData)
        {
            FeedEventData = eventData;
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { SetProperty(ref timestamp, value); }
        }

        /// <summary>
        /// This raises a change event for Timestamp without changing its value, so listeners read
        /// it again.
        /// </summary>
        public void PokeTimestamp()
        {
            RaisePropertyChanged("Timestamp");
        }

        public string Subject
        {
            get { return subject; }
            set { SetProperty(ref subject, value); }
        }

        public string Preview
        {
            get { return preview; }
            set { SetProperty(ref preview, value); }
        }

        public string PreviewIcon
        {
            get { return previewIcon; }
            set { SetProperty(ref previewIcon, value); }
        }

        public bool Unread
        {
            get { return unread; }
            // ReadStatusChanged is passed to this SetProperty overload as a callback that takes
            // the previous and new values.
            set { SetProperty(ref unread, value, "Unread", ReadStatusChanged); }
        }

        public FeedEventData FeedEventData
        {
            get { return feedEventData; } 
            set { SetProperty(ref feedEventData, value); }
        }

        public long MessageId
        {
            get { return messageId; }
            set { SetProperty(ref messageId, value); }
        }

        private void ReadStatusChanged(bool previousValue, bool newValue)
        {
            // With no handler assigned, a change to the read state goes only through the normal
            // property notification.
            if (OnReadStatusChanged != null)
            {
                OnReadStatusChanged(MessageId, previousValue, newValue);
            }
        }

        /// <summary>
        /// The default does nothing; subclasses override it when a message affects inventory.
        /// </summary>
        public virtual void TriggerInventoryUpdates() {}

        public delegate void OnReadMessageDelegate(long messageId, bool oldUnreadValue, bool newUnreadValue);
    }
}
