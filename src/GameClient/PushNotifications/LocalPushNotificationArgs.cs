using System;
using System.Collections.Generic;

namespace GameClient.PushNotifications
{
    /// <summary>
    /// What a local push notification shows and when; the platform factory turns it into a native
    /// notification.
    /// </summary>
    public class LocalPushNotificationArgs
    {
        public DateTime fireDate;
        public string alertAction;
        public string alertBody;
        public int iconBadgeNumber;
        public bool hasAction;
        public string soundName;
        public Dictionary<string, string> userInfo;
    }
}
