/*
 * Provides an iOS remote coordinator that keeps no state: the scheduler argument is discarded,
 * Register does nothing, and GetNotifications returns a new empty list on each call.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using GameShared;
using GameClient.PushNotifications.Native;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient.PushNotifications
{
    /// <summary>
    /// No token request is made here, so OnTokenRecieved only passes on whatever the base class
    /// provides.
    /// </summary>
    public class iOSRemotePushNotificationCoordinator : AbstractRemotePushNotificationCoordinator
    {

        public iOSRemotePushNotificationCoordinator(IUnityTaskScheduler unityTaskScheduler)
        {
        }

         protected override IList<GamePushNotification> GetNotifications()
        {
            return new List<GamePushNotification>();
        }

        protected override void Register()
        {
        }

        /// <summary>
        /// This ends at once without ever calling callback, and nothing in this class starts it.
        /// </summary>
        IEnumerator WaitForToken( Action<String> callback )
        {
            yield break;
        }
 
        protected override void OnTokenRecieved( String token )
        {
            base.OnTokenRecieved( token );
        }

    }
}
