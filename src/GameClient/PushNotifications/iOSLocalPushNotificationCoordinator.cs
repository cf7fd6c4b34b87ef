/*
 * iOS local coordinator in which every operation is empty: it schedules and cancels nothing,
 * leaves the badge unchanged and reports an empty notification list.
 */
using System.Collections.Generic;
using System.Collections;
using GameShared;
using GameClient.PushNotifications.Native;
using Turbine;
using Turbine.Unity;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using UnityEngine;
using GameClient.PushNotifications;

namespace GameClient.PushNotifications
{
    public class iOSLocalPushNotificationCoordinator : AbstractLocalPushNotificationCoordinator 
    {

        /// <summary>
        /// Takes a scheduler so that NotificationService can construct it the same way as the
        /// Android coordinator.
        /// </summary>
        public iOSLocalPushNotificationCoordinator(IUnityTaskScheduler unityTaskScheduler)
        {
        }

        protected override IList<GamePushNotification> GetNotifications()
        {
            return new List<GamePushNotification>();
        }

        public override void Schedule(GamePushNotification notification)
        {
        }


        public override void Cancel(GamePushNotification notification)
        {
        }

        protected override void ClearBadgeNumber()
        {
        }
    }
}
