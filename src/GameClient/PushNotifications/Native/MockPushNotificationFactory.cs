/*
 * Creates mock native notifications. GenerateNative copies local-notification arguments into a
 * MockLocalPushNotification. GenerateNativeFromReference takes a Guid, reads the type stored for
 * it in PlayerPrefs on the Unity scheduler, and builds a remote or local mock from that type,
 * throwing when the type is not recognised.
 */
using System;
using GameClient.PushNotifications;
using GameClient.PushNotifications.Native;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient.PushNotifications.Native
{
    public class MockPushNotificationFactory : AbstractPushNotificationFactory
    {
        private IUnityTaskScheduler unityTaskScheduler;

        public MockPushNotificationFactory( IUnityTaskScheduler unityTaskScheduler)
        {
            this.unityTaskScheduler = unityTaskScheduler;
        }

        public override INativePushNotification GenerateNative(LocalPushNotificationArgs arg)
        {
            // Fields are copied one to one, and a null userInfo becomes an empty dictionary, so
            // UserInfo on the result is never null.
            return new MockLocalPushNotification
            {
                AlertAction = arg.alertAction,
                AlertBody = arg.alertBody,
                ApplicationIconBadgeNumber = arg.iconBadgeNumber,
                AlertDate = arg.fireDate,
                HasAction = arg.hasAction,
                SoundName = arg.soundName,
                UserInfo = arg.userInfo == null ? new System.Collections.Generic.Dictionary<String, String>() : arg.userInfo
            };
        }


        protected override INativePushNotification GenerateNativeFromReference( object reference )
        {
            // The reference must be a boxed Guid. Anything else makes this cast throw
            // InvalidCastException, and a null reference throws NullReferenceException.
            Guid guid = (Guid)reference;

            String type = null;
            try
            {
                type = unityTaskScheduler.Start(() =>
                {
                    // The key follows the pattern EditorNotification_{guid}_type, with the Guid in
                    // its default hyphenated string form.
                    return PlayerPrefs.GetString( String.Format( "EditorNotification_{0}_type", guid.ToString() ) );
                }).GetResult();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger<MockPushNotificationFactory>().Error("Failed to load LocalCoordinatorData from PlayerPrefs. {0}", ex);
            }

            // Only the exact strings Remote and Local are accepted. A failed read, which leaves
            // type null, a missing key, or any other value ends in the ArgumentException below.
            switch (type)
            {
                case "Remote":
                    return new MockRemotePushNotification();

                case "Local":
                    return new MockLocalPushNotification(guid);

                default:
                    throw new ArgumentException("Attempt to parse editor notification type, id provided did not reference a type.");
            }
  
        }
    }

    public class MockRemotePushNotification : INativePushNotification
    {
        public MockRemotePushNotification()
        {

        }

        public string AlertBody
        {
            get { throw new NotImplementedException(); }
        }

        public int ApplicationIconBadgeNumber
        {
            get { throw new NotImplementedException(); }
        }

        public bool HasAction
        {
            get { throw new NotImplementedException(); }
        }

        public string SoundName
        {
            get { throw new NotImplementedException(); }
        }

        public System.Collections.IDictionary UserInfo
        {
            get { throw new NotImplementedException(); }
        }
    }
}
