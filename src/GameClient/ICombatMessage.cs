using System;

namespace GameClient
{
    /// <summary>
    /// A combat report as its list button shows it: subject, preview line and an update signal.
    /// </summary>
    public interface ICombatMessage
    {
        event EventHandler MessageUpdated;

        string Subject { get; }

        string Preview { get; }
    }
}
