/*
 * Builds Android local notifications from args and recovers them from a stored reference, which
 * may be the live object or its serializable copy.
 */
using System;
using System.Collections.Generic;

namespace GameClient.PushNotifications.Native
{
    public class AndroidPushNotificationFactory : AbstractPushNotificationFactory
    {
        public override INativePushNotification GenerateNative(LocalPushNotificationArgs args)
        {
            // The id is the hash of a new Guid, so it is an arbitrary int and may be negative. A
            // null userInfo becomes an empty dictionary; otherwise the caller's dictionary object
            // is stored, so later user-info writes go into it.
            AndroidLocalPushNotification notification = new AndroidLocalPushNotification
            {
                NotificationId = Guid.NewGuid().GetHashCode(),
                AlertDate = args.fireDate,
                AlertBody = args.alertBody,
                HasAction = args.hasAction,
                SoundName = args.soundName,
                UserInfo = args.userInfo != null ? args.userInfo : new Dictionary<string, string>(),
                ApplicationIconBadgeNumber = args.iconBadgeNumber
            };
            return notification;
        }

        protected override INativePushNotification GenerateNativeFromReference(object reference)
        {
            if (reference == null)
            {
                throw new NullReferenceException("Attempting to create notification from reference failed. Null Reference.");
            }

            // An Android notification is returned as the same object.
            if (reference is AndroidLocalPushNotification)
            {
                return reference as AndroidLocalPushNotification;
            }

            // The serializable form is copied into a new notification, which rebuilds its user
            // info from the pair list.
            if (reference is SerializableAndroidLocalPushNotification)
            {
                AndroidLocalPushNotification nativeNotification = new AndroidLocalPushNotification();
                SerializableAndroidLocalPushNotification serializableNotification = (SerializableAndroidLocalPushNotification)reference;
                serializableNotification.CopyTo(nativeNotification);
                return nativeNotification;
            }

            // Any other reference type gives null.
            return null;
        }

    }
}
