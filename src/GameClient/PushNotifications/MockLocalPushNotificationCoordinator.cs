/*
 * Simulates local notifications inside the game process. Scheduled notifications sit in an
 * in-memory cache, and a coroutine checks it once a second, logging and dropping any whose alert
 * date has passed. Only the Guids of cached entries are written to PlayerPrefs, as a
 * comma-separated list. Each notification's own data is handled through the native object's Save
 * and Clear calls. On Initialize the Guid list is read back, each Guid is rebuilt through the
 * NotificationService factory, and the surviving list is rewritten.
 */
using System.Collections.Generic;
using GameClient.PushNotifications;
using GameClient.PushNotifications.Native;
using Turbine;
using Turbine.Unity;
using Turbine.Logging;
using System.Text;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using System;
using Turbine.Threading.Deferrable;
using GameShared;
using System.Collections;

namespace GameClient.PushNotifications
{
    public class MockLocalPushNotificationCoordinator : AbstractLocalPushNotificationCoordinator
    {
        /// <summary>
        /// Log entries from this class are attributed to NotificationService, not to this type.
        /// </summary>
        private ILogger Log = LogManager.GetLogger<NotificationService>();

        /// <summary>
        /// This cache is the single source for both the per-second checks and the Guid list that
        /// SaveToDisk writes.
        /// </summary>
        private List<GamePushNotification> pushNotificationCache = new List<GamePushNotification>();

        /// <summary>
        /// A reused buffer that is cleared at the start of every evaluation and is only used there.
        /// </summary>
        private List<GamePushNotification> listToRemove = new List<GamePushNotification>();

        private IUnityTaskScheduler unityTaskScheduler;

        public MockLocalPushNotificationCoordinator(IUnityTaskScheduler unityTaskScheduler)
        {
            this.unityTaskScheduler = unityTaskScheduler;
        }

        /// <summary>
        /// The base class is initialized first, then entries are restored, and only after that does
        /// the coroutine start, so its first tick already sees the restored notifications.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            LoadFromDisk();
            // This coroutine never ends, so the check runs every second for the life of the
            // scheduler.
            unityTaskScheduler.StartCoroutine( () => { return Routine(); } );
        }

        /// <summary>
        /// Each pass evaluates first and waits afterwards, so a notification can fire up to about a
        /// second late: an alert at 12:00:00.3 misses the check at 12:00:00.0 and fires on the
        /// check at 12:00:01.0.
        /// </summary>
        IEnumerator Routine ()
        {
            while( true )
            {
                EvaluateNotifications();
                yield return new WaitForSeconds ( 1 );
            }
        }

        void EvaluateNotifications ()
        {
            // Removals are collected first because pushNotificationCache cannot change while it is
            // being enumerated.
            listToRemove.Clear();
            foreach ( GamePushNotification notif in pushNotificationCache )
            {
                try
                {
                    MockLocalPushNotification localNotofication = (MockLocalPushNotification)notif.GetNativeNotification ();

                    // The comparison is strict, so an alert date exactly equal to now waits for
                    // the next tick; a DateTime of Local or Unspecified kind is converted from
                    // local time before comparing.
                    if ( localNotofication.AlertDate.ToUniversalTime() < DateTimeService.Current.UtcNow ) 
                    {
                        Log.Info( "[Push Notification]: {0}, {1}, Fired at {2}", localNotofication.AlertAction, 
                                localNotofication.AlertBody,localNotofication.AlertDate);
                        // Firing only produces a log line; the entry is then queued for removal
                        // and cleared, the same clean-up that Cancel does.
                        listToRemove.Add( notif );
                        localNotofication.Clear();
                    }
                }
                catch( Exception ex )
                {
                    Log.Error ( "Error Processing Push Notification: {0}", ex );
                    // Any entry that throws, including one whose native object is not a
                    // MockLocalPushNotification, is also dropped, so it is not retried every
                    // second.
                    listToRemove.Add ( notif );
                }
            }

            // The save happens only when something was removed, so idle ticks queue no PlayerPrefs
            // writes.
            if ( listToRemove.Count > 0 ) 
            {
                foreach ( GamePushNotification notif in listToRemove )
                {
                    pushNotificationCache.Remove ( notif );
                }
                SaveToDisk();
            }
        }

        /// <summary>
        /// Off by default, so PrintNotificationsStatus does nothing unless this is changed in code.
        /// </summary>
        static bool printAllNotifs = false;
        /// <summary>
        /// This uses the same fired and pending split as EvaluateNotifications but removes nothing.
        /// </summary>
        public void PrintNotificationsStatus()
        {
            if (!printAllNotifs)
            {
                return;
            }

            Log.Debug ("Currently cached notifications:");
            foreach ( GamePushNotification notif in pushNotificationCache ) 
            {
                try 
                {
                    MockLocalPushNotification localNotofication = (MockLocalPushNotification)notif.GetNativeNotification ();

                    if ( localNotofication.AlertDate.ToUniversalTime() < DateTimeService.Current.UtcNow ) 
                    {
                        Log.Debug ("[Push Notification]: {0}, {1}, Fired at {2}", localNotofication.AlertAction, 
                                   localNotofication.AlertBody,localNotofication.AlertDate);
                    }
                    else
                    {
                        Log.Debug ("[Push Notification]: {0}, {1}, Will Fire at {2}", localNotofication.AlertAction, 
                                   localNotofication.AlertBody,localNotofication.AlertDate);
                    }
                }
                catch ( Exception ex ) {
                    Log.Error ( "Error Processing Push Notification: {0}", ex );
                }
            }
        }

        /// <summary>
        /// No id is assigned here; the native object's Guid is the key. Adding the same
        /// notification twice stores its Guid twice.
        /// </summary>
        public override void Schedule(GamePushNotification notification)
        {
            MockLocalPushNotification localNotification = (MockLocalPushNotification)notification.GetNativeNotification();
            // The per-Guid data is saved before the id enters the list, so a restored id always
            // has data behind it.
            localNotification.Save ();
            pushNotificationCache.Add( notification );
            SaveToDisk ();
            PrintNotificationsStatus ();
        }

        protected override void ClearBadgeNumber()
        {

        }

        public override void Cancel(GamePushNotification notification)
        {
            MockLocalPushNotification localNotification = (MockLocalPushNotification)notification.GetNativeNotification();
            localNotification.Clear ();
            // List.Remove drops only the first equal entry; if none is found, Clear and the save
            // still run.
            pushNotificationCache.Remove( notification );
            SaveToDisk ();
            PrintNotificationsStatus ();
        }

        private void SaveToDisk ()
        {
            StringBuilder sb = new StringBuilder ();
            foreach ( GamePushNotification notif in pushNotificationCache )
            {
                // The comma goes before every entry except the first, so a, b and c become
                // "a,b,c".
                if ( sb.Length > 0 )
                {
                    sb.Append( "," );
                }

                MockLocalPushNotification localNotification = (MockLocalPushNotification)notif.GetNativeNotification();
                sb.Append ( localNotification.Guid );
            }

            // StringBuilder is captured and read later on the main thread; the result becomes
            // "guid1,guid2", or an empty string when nothing is scheduled.
            unityTaskScheduler.QueueTask( () => 
            {
                PlayerPrefs.SetString( "EditorNotification_List", sb.ToString() );
            }
            );
        }

        private void LoadFromDisk()
        {

            // If this factory is null, each GenerateFromReference call below throws inside its own
            // try, so every id is logged and skipped and the rewrite empties the stored list.
            AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;

            String list = null;

            try
            {
                // If the read throws, list stays null, the parsing is skipped, and SaveToDisk then
                // stores the list built from the cache.
                list = unityTaskScheduler.Start( () => 
                {
                    return PlayerPrefs.GetString( "EditorNotification_List", string.Empty );
                } ).GetResult();
            }
            catch ( Exception ex )
            {
                Log.Error( "Failed to load LocalCoordinatorData from PlayerPrefs. {0}", ex );
            }

            if ( !string.IsNullOrEmpty( list ) )
            {
                // Parts are not trimmed, so "a,,b" yields an empty part that fails to parse as a
                // Guid and is skipped.
                string[] parts = list.Split( ',' );
                foreach( string guidString in parts ) 
                {
                    try 
                    {
                        // A malformed Guid or missing type data throws here, so that entry is
                        // logged and skipped.
                        pushNotificationCache.Add( factory.GenerateFromReference( new Guid( guidString ) ) );
                    }
                    catch( Exception ex ) 
                    {
                        Log.Error( "Attempting to handle notification id " + guidString + " failed. {0}", ex );
                    }
                }
            }
            // The list is written straight back, so ids that failed to load are dropped from
            // storage.
            SaveToDisk();
            PrintNotificationsStatus();
        }
        /// <summary>
        /// This returns the live list, not a copy, so callers can change the cache.
        /// </summary>
        protected override IList<GamePushNotification> GetNotifications()
        {
            return pushNotificationCache;
        }
    }
}
