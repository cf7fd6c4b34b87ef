/*
 * Registers the Android device for remote push through Firebase Cloud Messaging and forwards each
 * token to the game server. Register subscribes to the FirebaseMessaging token and message events
 * through the Unity scheduler, and only on Android. Each token received is stored on the base
 * coordinator and posted with the device id and the "fcm" token type. The device id is the
 * advertising identifier, requested when the first token arrives and reused once it is set.
 */
using System;
using System.Collections.Generic;
using Firebase.Messaging;
using PushNotificationServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient.PushNotifications
{
    public class AndroidRemotePushNotificationCoordinator : AbstractRemotePushNotificationCoordinator
    {
        private IUnityTaskScheduler unityTaskScheduler;

        public string DeviceUniqueID { get; protected set; }
        private ILogger Log = LogManager.GetLogger<AndroidRemotePushNotificationCoordinator>();

        /// <summary>
        /// Sent as the token type with every device registration call.
        /// </summary>
        private const string TokenType = "fcm";

        public AndroidRemotePushNotificationCoordinator(IUnityTaskScheduler unityTaskScheduler)
        {
            this.unityTaskScheduler = unityTaskScheduler;
        }

        /// <summary>
        /// The remote coordinator keeps no notifications of its own, so it reports an empty list.
        /// </summary>
        protected override IList<GamePushNotification> GetNotifications()
        {
            return new List<GamePushNotification>();
        }

        protected override void Register()
        {
            if ( Application.platform == RuntimePlatform.Android )
            {
                unityTaskScheduler.Start( () =>
                    {
                        FirebaseMessaging.TokenReceived += OnAndroidTokenReceived;
                        FirebaseMessaging.MessageReceived += OnAndroidMessageReceived;
                    } );
            }
        }

        protected void OnAndroidTokenReceived ( object sender, TokenReceivedEventArgs args )
        {
            OnTokenRecieved( args.Token );
        }


        protected void OnAndroidMessageReceived( object sender, MessageReceivedEventArgs args )
        {
        }

        /// <summary>
        /// The whole step runs on the Unity scheduler, including the call to
        /// Application.RequestAdvertisingIdentifierAsync and the service lookup.
        /// </summary>
        protected override void OnTokenRecieved(String token)
        {
            unityTaskScheduler.Start( () => 
            {
                base.OnTokenRecieved( token );
                base.Token = token;

                PushNotificationService pushNotifService = ServiceProvider.Current.GetRequiredService<PushNotificationService>();

                if ( DeviceUniqueID == null )
                {
                    // The id arrives in a callback, and registration happens there only if an id
                    // came back. A null id leaves DeviceUniqueID null, so the next token requests
                    // it again.
                    Application.RequestAdvertisingIdentifierAsync(( string advertisingId, bool trackingEnabled, string error ) =>
                        {
                            DeviceUniqueID = advertisingId;
                            if ( DeviceUniqueID != null )
                            {
                                Log.Trace( "Registering push notification token with server" );
                                pushNotifService.PostRegisterDeviceDeferred( DeviceUniqueID, Token, TokenType );
                            }
                        });
                }
                else if ( DeviceUniqueID != null )
                {
                    Log.Trace( "Registering push notification token with server" );
                    pushNotifService.PostRegisterDeviceDeferred( DeviceUniqueID, Token, TokenType );
                }
            });
        }
    }
}
