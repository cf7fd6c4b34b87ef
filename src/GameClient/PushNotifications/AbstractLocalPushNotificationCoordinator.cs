/*
 * Base class for local notification coordinators. Initialize clears the badge and reschedules
 * every notification the subclass returns, cancelling those whose alert date has passed.
 * Subclasses supply Schedule, Cancel, badge clearing and the notification list. The shared helpers
 * find notifications by type and replace a notification of a given type depending on which alert
 * date is sooner.
 */
using System.Collections.Generic;
using System.Linq;
using GameClient.PushNotifications.Native;
using GameShared;
using Turbine.Logging;
using UnityEngine;

namespace GameClient.PushNotifications
{
    public abstract class AbstractLocalPushNotificationCoordinator : IInitializeService
    {
        public virtual void Initialize()
        {
            RefreshNotifications();
        }

        protected abstract IList<GamePushNotification> GetNotifications();

        public virtual void RefreshNotifications()
        {
            ClearBadgeNumber();
            IList<GamePushNotification> notifications = GetNotifications();
            for (int i = 0; i < notifications.Count; ++i)
            {
                Reschedule(notifications[i]);
            }
        }

        /// <summary>
        /// Lazy: GetNotifications runs only when the result is enumerated, and again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<T> GetNotificationsOfType<T>() where T : GamePushNotification
        {
            IList<GamePushNotification> notificationList = GetNotifications();
            foreach (GamePushNotification element in notificationList)
            {
                if (element is T)
                {
                    yield return element as T;
                }
            }
        }

        /// <summary>
        /// Compares only against the first existing notification of type T. By default the new one
        /// replaces it only if it isn't sooner: with an existing 10:00 alert, a new 09:00 one is
        /// dropped and an 11:00 one replaces it. The flag reverses this. Equal dates replace by
        /// default and are dropped with the flag. Scheduling goes through the current
        /// NotificationService's local coordinator.
        /// </summary>
        public virtual void ScheduleComparingAlertDateOfType<T>(T notification, bool scheduleIfSooner = false) where T : GamePushNotification
        {
            T occurrence = this.GetNotificationsOfType<T>().FirstOrDefault();

            if (occurrence != null)
            {
                bool isSooner = notification.AlertDate() < occurrence.AlertDate();

                if (scheduleIfSooner ? !isSooner : isSooner)
                {
                    return;
                }

                NotificationService.Current.LocalCoordinator.Cancel(occurrence);
            }

            NotificationService.Current.LocalCoordinator.Schedule(notification);
        }

        public abstract void Schedule(GamePushNotification notification);

        protected abstract void ClearBadgeNumber();

        public virtual void Update(GamePushNotification notification)
        {
            // Refreshes the native type key before rescheduling.
            notification.UpdateNativeNotification();
            Reschedule(notification);
        }

        protected virtual void Reschedule(GamePushNotification notification)
        {
            // Cancels first, then schedules again only if the alert date in UTC is still in the
            // future, so past alerts end up cancelled.
            Cancel(notification);
            if (notification.AlertDate().ToUniversalTime() > DateTimeService.Current.UtcNow)
            {
                Schedule(notification);
            }
        }

        public abstract void Cancel(GamePushNotification notification);
    }
}
