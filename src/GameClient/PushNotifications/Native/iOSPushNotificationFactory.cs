/*
 * iOS notification factory. GenerateNative and GenerateNativeFromReference both return null, so
 * callers get no native notification on this platform.
 */
using GameClient.PushNotifications;
using GameClient.PushNotifications.Native;
using UnityEngine;

namespace GameClient.PushNotifications.Native
{
    public class iOSPushNotificationFactory : AbstractPushNotificationFactory
    {
        public iOSPushNotificationFactory()
        {
        }

        public override INativePushNotification GenerateNative(LocalPushNotificationArgs args)
        {
            return null;
        }

        protected override INativePushNotification GenerateNativeFromReference(object reference)
        {
            return null; 
        }

    }
}
