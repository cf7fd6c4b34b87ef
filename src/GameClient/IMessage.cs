using System;
using FeedServiceClient;

namespace GameClient
{
    /// <summary>
    /// An inbox message as the message panels, the notification queue and the analytics see it.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Raised when the message's text changes, e.g. when the long data of its event arrives.
        /// </summary>
        event EventHandler MessageUpdated;

        FeedEventData FeedEventData { get; }

        PanelType PanelType { get; }

        long MessageId { get; }

        DateTime Timestamp { get; }

        string Subject { get; }

        string Preview { get; }

        bool Unread { get; set; }
    }
}
