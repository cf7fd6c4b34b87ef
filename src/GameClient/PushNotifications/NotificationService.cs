/*
 * Sets up push notifications for the running platform as a service resolved through the service
 * provider. Initialize first checks the ripcord named in NotificationConstants, then picks a
 * factory plus local and remote coordinators for iOS or Android. On any other platform, or when
 * the ripcord check fails, IsSupported ends up false. Coordinator initialization is queued on the
 * Unity scheduler, and an exception from either coordinator sets IsSupported back to false. Other
 * code, such as the Android local coordinator, reaches the chosen factory through Current.
 */
using System;
using GameClient.PushNotifications.Native;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient.PushNotifications
{
    [Service]
    public class NotificationService : IInitializeService
    {
        /// <summary>
        /// These three fields are set only by InstantiateOnPlatform and stay null when the ripcord
        /// or platform is unsupported, so check IsSupported before using them.
        /// </summary>
        public AbstractPushNotificationFactory NotificationFactory;

        public AbstractLocalPushNotificationCoordinator LocalCoordinator;

        public AbstractRemotePushNotificationCoordinator RemoteCoordinator;

        /// <summary>
        /// Looks the instance up in the current service provider on every access instead of caching
        /// it.
        /// </summary>
        public static NotificationService Current
        {
            get { return ServiceProvider.Current.GetService<NotificationService>(); }
        }

        public bool IsSupported { get; private set; }

        private IUnityTaskScheduler unityTaskScheduler;

        private ILogger Log;
        
        public NotificationService( IUnityTaskScheduler unityTaskScheduler,
                                        ILogManager logManager )
        {
            Log = logManager.GetLogger<NotificationService>();
            this.unityTaskScheduler = unityTaskScheduler;
        }

        public void Initialize()
        {
            // The ripcord check comes first, so when it fails no platform objects are constructed.
            if ( !IsSupportedByRipcord() )
            {
                IsSupported = false;
                return;
            }

            InstantiateOnPlatform();

            // Coordinator setup is only queued, so Initialize can return before it runs, and
            // IsSupported can still turn false afterwards.
            if ( IsSupported )
            {
                unityTaskScheduler.Start( () =>
                {
                    try
                    {
                        // If the local coordinator throws, the remote one is not initialized
                        // either.
                        LocalCoordinator.Initialize();
                        RemoteCoordinator.Initialize();
                    }
                    catch ( System.Exception e )
                    {
                        IsSupported = false;
                        Log.Error("Failed to initialize Notification service: {0}", e);
                    }

                } );
            }
        }

        private bool IsSupportedByRipcord()
        {
            return GameShared.RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment( NotificationConstants.RipcordName );
        }

        private void InstantiateOnPlatform()
        {
            IsSupported = true;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    NotificationFactory = new iOSPushNotificationFactory();
                    LocalCoordinator = new iOSLocalPushNotificationCoordinator(unityTaskScheduler);
                    RemoteCoordinator = new iOSRemotePushNotificationCoordinator(unityTaskScheduler);
                    break;
                case RuntimePlatform.Android:
                    NotificationFactory = new AndroidPushNotificationFactory();
                    LocalCoordinator = new AndroidLocalPushNotificationCoordinator(unityTaskScheduler);
                    RemoteCoordinator = new AndroidRemotePushNotificationCoordinator(unityTaskScheduler);
                    break;
                default:
                    Log.Info("Push Notifications not supported on current platform.");
                    IsSupported = false;
                    break;
            }
        }
        
     }

}
