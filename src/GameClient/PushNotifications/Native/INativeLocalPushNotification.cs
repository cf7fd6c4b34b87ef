using System;

namespace GameClient.PushNotifications.Native
{
    /// <summary>
    /// A notification scheduled by the game itself, whose fire date and user info it may change.
    /// </summary>
    public interface INativeLocalPushNotification
    {
        DateTime AlertDate { get; set; }

        void SetValueInUserInfo(string key, string value);
    }
}
