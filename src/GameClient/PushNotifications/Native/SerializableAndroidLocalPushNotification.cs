/*
 * Flat serializable copy of an Android local notification: its constructor turns user info into a
 * list of string pairs, and CopyTo writes every field back into an Android notification. The
 * Android factory uses CopyTo when rebuilding a notification from this form.
 */
using System;
using System.Collections.Generic;

namespace GameClient.PushNotifications.Native
{
    [Serializable]
    public class SerializableAndroidLocalPushNotification
    {
        /// <summary>
        /// Within this class, KeyValuePair means this nested mutable pair of strings, not the
        /// generic struct from System.Collections.Generic.
        /// </summary>
        [Serializable]
        public class KeyValuePair
        {
            public string key;
            public string value;

            public KeyValuePair(string _key, string _value)
            {
                key = _key;
                value = _value;
            }
        }

        public string alertBody;
        public int applicationBadgeNumber;
        public DateTime alertDate;
        public bool hasAction;
        public string soundName;
        public List<KeyValuePair> userInfo;
        /// <summary>
        /// -1 matches the Android notification's unset id.
        /// </summary>
        public int notificationId = -1;

        public SerializableAndroidLocalPushNotification(AndroidLocalPushNotification localPushNotification)
        {
            alertBody = localPushNotification.AlertBody;
            applicationBadgeNumber = localPushNotification.ApplicationIconBadgeNumber;
            alertDate = localPushNotification.AlertDate;
            hasAction = localPushNotification.HasAction;
            soundName = localPushNotification.SoundName;

            userInfo = new List<KeyValuePair>();

            notificationId = localPushNotification.NotificationId;

            // Keys and values are stored with ToString, so an int value 3 is saved as "3" and
            // comes back as a string.
            foreach (object key in localPushNotification.UserInfo.Keys)
            {
                object val = localPushNotification.UserInfo[key];
                userInfo.Add(new KeyValuePair(key.ToString(), val.ToString()));
            }
        }

        /// <summary>
        /// Overwrites every field of the target, including its id.
        /// </summary>
        public void CopyTo(AndroidLocalPushNotification pushNotification)
        {
            pushNotification.AlertBody = alertBody;
            pushNotification.ApplicationIconBadgeNumber = applicationBadgeNumber;
            pushNotification.AlertDate = alertDate;
            pushNotification.HasAction = hasAction;
            pushNotification.SoundName = soundName;
            pushNotification.NotificationId = notificationId;

            // An existing dictionary is cleared in place, so the target keeps the same dictionary
            // object; a null one is replaced with a new string dictionary.
            if (pushNotification.UserInfo != null)
            {
                pushNotification.UserInfo.Clear();
            }
            else
            {
                pushNotification.UserInfo = new Dictionary<string, string>();
            }

            foreach(KeyValuePair kvp in userInfo)
            {
                // Written through the indexer, so a key repeated in the list keeps its last value.
                pushNotification.UserInfo[kvp.key] = kvp.value;
            }
        }
    }
}
