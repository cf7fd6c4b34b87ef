/*
 * Shared part of notification creation: subclasses build native notifications from args or from a
 * stored reference, and this class turns a native notification back into the game subclass its
 * type key names.
 */
using System;

namespace GameClient.PushNotifications.Native
{
    public abstract class AbstractPushNotificationFactory
    {
        public GamePushNotification Generate(LocalPushNotificationArgs args)
        {
            // The native notification must already carry the type key in its user info, or the
            // lookup below throws.
            return GenerateFromNative(GenerateNative(args));
        }

        public GamePushNotification GenerateFromReference(object reference)
        {
            INativePushNotification nativePushNotification = GenerateNativeFromReference(reference);
            return GenerateFromNative(nativePushNotification);
        }

        /// <summary>
        /// The type key must name a class in GameClient.PushNotifications in Assembly-CSharp that
        /// has a public constructor taking the native notification, e.g. "FooNotification" resolves
        /// "GameClient.PushNotifications.FooNotification,Assembly-CSharp". A missing key throws
        /// ArgumentException and an unresolved name throws NotImplementedException.
        /// </summary>
        private GamePushNotification GenerateFromNative(INativePushNotification nativeNotification)
        {
            if (!nativeNotification.UserInfo.Contains(NotificationConstants.TypeKey))
            {
                throw new ArgumentException("Attempting to Generate a Notification but the user info doesn't contain a type key.");
            }

            object typeValue = nativeNotification.UserInfo[NotificationConstants.TypeKey];
            Type type = Type.GetType(string.Format("GameClient.PushNotifications.{0},Assembly-CSharp", typeValue));
            if (type == null)
            {
                throw new NotImplementedException("Attempting to Generate a Notification but " + typeValue + " was not supported.");
            }

            return (GamePushNotification)Activator.CreateInstance(type, nativeNotification);
        }

        public abstract INativePushNotification GenerateNative(LocalPushNotificationArgs arg);

        protected abstract INativePushNotification GenerateNativeFromReference(object reference);
    }
}
