using System;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// One folder of the message center: its messages, newest first, and how many are unread.
    /// </summary>
    public class MessageCategory : NotificationObject, IMessageCategory
    {
        private NotifyList<Message> messages = new NotifyList<Message>();
        private int unreadCount;

        /// <summary>
        /// Raised for each message that arrives while the game runs (not for the history read at
        /// start).
        /// </summary>
        public event Action<IMessage> OnNewMessageAdded;

        /// <summary>
        /// Raised when the unread count changes.
        /// </summary>
        public event EventHandler UnreadCountChanged;

        public NotifyList<Message> Messages
        {
            get { return messages; }
            set { SetProperty(ref messages, value, "Messages"); }
        }

        public int UnreadCount
        {
            get { return unreadCount; }
            private set
            {
                if (SetProperty(ref unreadCount, value, "UnreadCount"))
                {
                    UnreadCountChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Adds the message unless one with its id is already here; returns whether it was added.
        /// </summary>
        public bool Add(Message message, bool isNew)
        {
            foreach (Message existing in Messages)
            {
                if (existing.MessageId == message.MessageId && existing.GetType() == message.GetType())
                {
                    return false;
                }
            }

            int index = 0;
            while (index < Messages.Count && Messages[index].Timestamp > message.Timestamp)
            {
                ++index;
            }
            Messages.Insert(index, message);
            message.OnReadStatusChanged += OnReadStatusChanged;
            if (message.Unread)
            {
                ++UnreadCount;
            }

            if (isNew)
            {
                message.TriggerInventoryUpdates();
                IMessage newMessage = message as IMessage;
                if (newMessage != null)
                {
                    OnNewMessageAdded?.Invoke(newMessage);
                }
            }
            return true;
        }

        private void OnReadStatusChanged(long messageId, bool oldUnreadValue, bool newUnreadValue)
        {
            int count = 0;
            foreach (Message message in Messages)
            {
                if (message.Unread)
                {
                    ++count;
                }
            }
            UnreadCount = count;
        }
    }
}
