/*
 * Keeps Android local notifications in an in-memory list and hands them to the OS only while the
 * app is paused. Schedule gives each notification a new id from a GUID's hash code, appends it and
 * saves the list to PlayerPrefs as JSON. Loading rebuilds the list from those prefs through the
 * NotificationService factory and drops entries whose alert time has passed. On pause, every
 * unexpired entry is sent to the system and the list is saved; on resume, each one is cancelled
 * again. The list is loaded lazily by ScheduledNotifications or eagerly by Initialize.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameClient.PushNotifications.Native;
using Turbine;
using Turbine.Unity;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameClient.PushNotifications;
using Turbine.Threading.Deferrable;

namespace GameClient.PushNotifications
{
    public class AndroidLocalPushNotificationCoordinator : AbstractLocalPushNotificationCoordinator
    {
        /// <summary>
        /// PlayerPrefs key under which the JSON form of LocalCoordinatorData is written and read
        /// back.
        /// </summary>
        private readonly string LOCAL_NOTIFICATION_DATA = "ANDROID_LOCAL_PN_DATA";

        private ILogger Log = LogManager.GetLogger<NotificationService>();

        /// <summary>
        /// PlayerPrefs reads and writes go through this scheduler, because Unity's PlayerPrefs API
        /// is meant to be used from the main thread.
        /// </summary>
        private IUnityTaskScheduler unityTaskScheduler;

        /// <summary>
        /// Serializable mirror of scheduledNotifications. It is rebuilt from the list on every save
        /// and replaced on every load.
        /// </summary>
        private LocalCoordinatorData notificationData;

        /// <summary>
        /// Stays null until the first load. RemoveExpiredNotifications and SaveNotificationsToDisk
        /// read this field directly, so they only work after a load has created the list.
        /// </summary>
        private List<GamePushNotification> scheduledNotifications;

        public AndroidLocalPushNotificationCoordinator(IUnityTaskScheduler unityTaskScheduler)
        {
            this.unityTaskScheduler = unityTaskScheduler;
        }
        /// <summary>
        /// The first read triggers LoadNotificationsFromDisk, so callers see persisted
        /// notifications even before Initialize has run.
        /// </summary>
        public List<GamePushNotification> ScheduledNotifications
        {
            get
            {
                if ( scheduledNotifications == null )
                {
                    LoadNotificationsFromDisk();
                }
                return scheduledNotifications;
            }
        }
        /// <summary>
        /// The pause handlers touch the list, so the load here ensures it exists before the first
        /// pause event arrives.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            MonoBehaviourHost.Instance.Paused += MonoBehaviourHost_Paused;
            MonoBehaviourHost.Instance.Unpaused += MonoBehaviourHost_Unpaused;
            LoadNotificationsFromDisk();
        }

        /// <summary>
        /// Removes the entry from the in-memory list only. The stored copy is rewritten on the next
        /// save, for example when the host pauses.
        /// </summary>
        public override void Cancel(GamePushNotification notification)
        {
            ScheduledNotifications.Remove(notification);
        }

        public override void Schedule( GamePushNotification notification )
        {
            // If the native notification is not an AndroidLocalPushNotification, the cast throws;
            // the exception is logged and the notification is neither added nor saved.
            try
            {
                AndroidLocalPushNotification localNotification = (AndroidLocalPushNotification)notification.GetNativeNotification();
                // This id is what SystemLevelSchedule, SystemLevelCancel and Reschedule use to
                // match OS entries and list entries.
                localNotification.NotificationId = Guid.NewGuid().GetHashCode();
                ScheduledNotifications.Add( notification );
                // Saving right away keeps the notification across a restart even if the app is
                // never paused.
                SaveNotificationsToDisk();
            }
            catch ( Exception ex )
            {
                Log.Error( "Failed to schedule notification: {0}", ex );
            }
        }

        protected override void ClearBadgeNumber()
        {

        }

        /// <summary>
        /// Cancels the OS entry, drops list entries with the same id, then calls Schedule, which
        /// assigns the notification a fresh id.
        /// </summary>
        protected override void Reschedule( GamePushNotification notification )
        {
            SystemLevelCancel( notification );

            var incomingNative = notification.GetNativeNotification() as AndroidLocalPushNotification;
            for ( int i = 0; i < ScheduledNotifications.Count; i++ )
            {
                GamePushNotification pn = ScheduledNotifications[i];
                var theNative = pn.GetNativeNotification() as AndroidLocalPushNotification;
                if ( theNative.NotificationId == incomingNative.NotificationId )
                {
                    ScheduledNotifications.RemoveAt( i );
                }
            }
            Schedule( notification );
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while the coordinator changes its own list.
        /// </summary>
        protected override IList<GamePushNotification> GetNotifications()
        {
            return new List<GamePushNotification>( ScheduledNotifications );
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries not yet visited. Example: with
        /// entries 0 and 1 both expired, removing 1 first leaves 0 at its index.
        /// </summary>
        private void RemoveExpiredNotifications()
        {
            for ( int i = scheduledNotifications.Count - 1; i >= 0; --i )
            {
                var notif = scheduledNotifications[i].GetNativeNotification() as AndroidLocalPushNotification;
                // The alert date is converted to UTC before it is compared with the service clock.
                // An alert due exactly now is kept, since only strictly earlier dates are removed.
                if ( notif.AlertDate.ToUniversalTime() < DateTimeService.Current.UtcNow )
                {
                    scheduledNotifications.RemoveAt( i );
                }
            }
        }

        private void SystemLevelSchedule( GamePushNotification notification )
        {
            Log.Trace("Scheduling a local notification.");
            try
            {
                AndroidLocalPushNotification localNotification = (AndroidLocalPushNotification)notification.GetNativeNotification();

                // The sound flag is true only when a sound name is set. The colour, the two true
                // flags and the icon names are the same for every notification.
                AndroidLocalNotifications.SendNotification(
                    localNotification.NotificationId,
                    localNotification.Delay,
                    localNotification.AlertTitle,
                    localNotification.AlertBody,
                    new Color32(0,0,0,255),
                    !string.IsNullOrEmpty(localNotification.SoundName),
                    true,
                    true,
                    "app_icon",
                    "small_icon");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to schedule notification: {0}", ex);
            }
        }


        private void SystemLevelCancel(GamePushNotification notificaion)
        {
            AndroidLocalPushNotification localNotification = (AndroidLocalPushNotification)notificaion.GetNativeNotification();

            if (localNotification.NotificationId == -1)
            {
                Log.Warn("Trying to cancel a notification that has an invalid notification id");
                return;
            }
            
            AndroidLocalNotifications.CancelNotification(localNotification.NotificationId);;
        }

        /// <summary>
        /// Rebuilds the serializable list from scheduledNotifications, then queues the PlayerPrefs
        /// write. The queued lambda reads notificationData when it runs, so it stores the field's
        /// state at that time.
        /// </summary>
        private void SaveNotificationsToDisk()
        {
            if ( notificationData == null )
            {
                notificationData = new LocalCoordinatorData();
            }

            if ( notificationData.notifications == null )
            {
                notificationData.notifications = new List<SerializableAndroidLocalPushNotification>();
            }
            else
            {
                notificationData.notifications.Clear();
            }

            foreach ( GamePushNotification n in scheduledNotifications )
            {
                AndroidLocalPushNotification localNotification = n.GetNativeNotification() as AndroidLocalPushNotification;
                notificationData.notifications.Add( new SerializableAndroidLocalPushNotification( localNotification ) );
            }

            unityTaskScheduler.QueueTask( () =>
            {
                PlayerPrefs.SetString( LOCAL_NOTIFICATION_DATA, JsonUtility.ToJson( notificationData ) );
            } );
        }

        /// <summary>
        /// Reads the stored JSON synchronously: the read is started on the Unity scheduler and
        /// GetResult waits for the string.
        /// </summary>
        private void LoadNotificationsFromDisk()
        {
            try
            {
                String data = unityTaskScheduler.Start( () =>
                {
                    return PlayerPrefs.GetString( LOCAL_NOTIFICATION_DATA, null );
                } ).GetResult();
                if ( !string.IsNullOrEmpty( data ) )
                {
                    notificationData = JsonUtility.FromJson<LocalCoordinatorData>( data );
                }
            }
            catch ( Exception ex )
            {
                Log.Error( "Failed to load LocalCoordinatorData from PlayerPrefs. {0}", ex );
            }
            // After a failed or empty read, falls back to an empty container so the rest of the
            // method can run unconditionally.
            if ( notificationData == null )
            {
                Log.Trace( "Creating new LocalCoordinatorData" );
                notificationData = new LocalCoordinatorData();
            }
            if ( notificationData.notifications == null )
            {
                Log.Warn( "Loaded LocalCoordinatorData but it contained no list!" );
                notificationData.notifications = new List<SerializableAndroidLocalPushNotification>();
            }

            // The existing list object is reused and cleared, so references obtained earlier
            // through ScheduledNotifications stay valid.
            if ( scheduledNotifications == null )
            {
                scheduledNotifications = new List<GamePushNotification>();
            }
            else
            {
                scheduledNotifications.Clear();
            }

            var factory = NotificationService.Current.NotificationFactory;
            foreach ( var theNotif in notificationData.notifications )
            {
                // Each stored entry is rebuilt separately, so one that fails is logged and skipped
                // without aborting the whole load.
                try
                {
                    scheduledNotifications.Add( factory.GenerateFromReference( theNotif ) );
                }
                catch ( Exception ex )
                {
                    Log.Error( "Error attempting to generate push notification data: {0}", ex );
                }
            }
            // Expired entries are dropped from memory only; notificationData keeps them until the
            // next save.
            RemoveExpiredNotifications();
        }

        /// <summary>
        /// On pause, the whole unexpired list is handed to the OS and then saved, so the alerts can
        /// fire while the game is in the background.
        /// </summary>
        private void MonoBehaviourHost_Paused( object sender, EventArgs e )
        {
            RemoveExpiredNotifications();
            Log.Trace( "Scheduling {0} local notification(s).", ScheduledNotifications.Count );
            for ( int i = 0; i < ScheduledNotifications.Count; ++i )
            {
                var notification = ScheduledNotifications[i];
                SystemLevelSchedule( notification );
            }

            SaveNotificationsToDisk();
        }

        /// <summary>
        /// On resume, every listed alert is cancelled at the OS level, but the list itself is kept
        /// for the next pause.
        /// </summary>
        private void MonoBehaviourHost_Unpaused( object sender, EventArgs e )
        {
            RemoveExpiredNotifications();

            Log.Trace( "Canceling {0} local notification(s).", ScheduledNotifications.Count );
            for ( int i = 0; i < ScheduledNotifications.Count; ++i )
            {
                var notification = ScheduledNotifications[i];
                SystemLevelCancel( notification );
            }
        }

        /// <summary>
        /// Wrapper type for JsonUtility, which serializes public fields of [Serializable] classes
        /// and cannot take a bare list at the top level.
        /// </summary>
        [Serializable]
        public class LocalCoordinatorData
        {
            public List<SerializableAndroidLocalPushNotification> notifications = new List<SerializableAndroidLocalPushNotification>();
        }
    }
}
