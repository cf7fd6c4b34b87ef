/*
 * Game-level notification wrapping a native notification; the subclass's class name is written
 * into the native user info so the factory can rebuild the same subclass later.
 */
using GameClient.PushNotifications.Native;
using GameShared;
using System;
using Turbine;
using Turbine.Logging;

namespace GameClient.PushNotifications
{
    public abstract class GamePushNotification
    {
        protected INativePushNotification nativeNotification;

        protected GamePushNotification(){ }

        /// <summary>
        /// Builds the native notification with the registered NotificationService's factory, so
        /// that service must be registered.
        /// </summary>
        protected GamePushNotification(LocalPushNotificationArgs args)
        {
            AbstractPushNotificationFactory factory = ServiceProvider.Current.GetRequiredService<NotificationService>().NotificationFactory;
            nativeNotification = factory.GenerateNative(args);
        }

        protected GamePushNotification(INativePushNotification notification)
        {
            nativeNotification = notification;
        }

        /// <summary>
        /// Refreshes the type key first so the factory can rebuild the returned native
        /// notification.
        /// </summary>
        public INativePushNotification GetNativeNotification()
        {
            UpdateNativeNotification();
            return nativeNotification;
        }

        /// <summary>
        /// A null native notification is skipped silently; a remote one has no writable user info
        /// here and only logs an error.
        /// </summary>
        public virtual void UpdateNativeNotification() 
        {
            if (nativeNotification == null)
            {
                return;
            }

            INativeLocalPushNotification nativeLocalPushNotification = nativeNotification as INativeLocalPushNotification;
            if (nativeLocalPushNotification == null)
            {
                LogManager.GetLogger<GamePushNotification>().Error("Modifying User Info on Remote Notifications is not supported.");
                return;
            }
            // GetType().Name is the runtime subclass name without its namespace; the factory adds
            // GameClient.PushNotifications back.
            nativeLocalPushNotification.SetValueInUserInfo(NotificationConstants.TypeKey, GetType().Name);
        }

        public DateTime AlertDate()
        {
            INativeLocalPushNotification nativelocalPushNotification = nativeNotification as INativeLocalPushNotification;
            if (nativelocalPushNotification != null)
            {
                return nativelocalPushNotification.AlertDate.ToUniversalTime();
            }

            // Without a local alert date this returns the current UTC time, so Reschedule won't
            // treat the notification as a future alert.
            return DateTimeService.Current.UtcNow;
        }
	}
}
