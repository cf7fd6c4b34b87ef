using System.Collections;

namespace GameClient.PushNotifications.Native
{
    /// <summary>
    /// A notification as the platform holds it, local or remote.
    /// </summary>
    public interface INativePushNotification
    {
        string AlertBody { get; }

        int ApplicationIconBadgeNumber { get; }

        bool HasAction { get; }

        string SoundName { get; }

        IDictionary UserInfo { get; }
    }
}
