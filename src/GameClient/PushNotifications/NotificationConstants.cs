/*
 * Shared string constants for push notifications: the notification-type key, the ripcord name that
 * NotificationService checks before enabling itself, and the unique-identifier key.
 */
using GameClient.PushNotifications;
using GameClient.PushNotifications.Native;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using GameShared;

namespace GameClient.PushNotifications
{
    public static class NotificationConstants
    {
        public static readonly string TypeKey = "NotificationType";
        public static readonly string RipcordName = "ripcord_PushNotifications";
        public static readonly string UniqueIdentifier = "NotificationId";
    }
}
