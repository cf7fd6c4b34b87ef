/*
 * Event data reporting a message's unread flag before and after a change. All three values are set
 * once in the constructor and are read-only afterwards.
 */
using System;

public class ReadStatusChangedEventArgs : EventArgs
{
    private readonly long messageId;
    /// <summary>
    /// Comparing old and new lets handlers tell read-to-unread changes from unread-to-read changes.
    /// </summary>
    private readonly bool oldUnreadValue;
    private readonly bool newUnreadValue;

    public ReadStatusChangedEventArgs(long messageId, bool oldUnreadValue, bool newUnreadValue)
    {
        this.messageId = messageId;
        this.oldUnreadValue = oldUnreadValue;
        this.newUnreadValue = newUnreadValue;
    }

    public long MessageId
    {
        get { return messageId; }
    }

    public bool OldUnreadValue
    {
        get { return oldUnreadValue; }
    }

    public bool NewUnreadValue
    {
        get { return newUnreadValue; }
    }
}
