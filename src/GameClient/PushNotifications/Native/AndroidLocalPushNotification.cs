/*
 * Android local notification kept as plain properties: alert text, date, badge, sound, action
 * flag, user info and an id, plus a computed delay and a localized title.
 * SerializableAndroidLocalPushNotification converts it to and from a form that stores user info as
 * a list of pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameClient.PushNotifications.Native;
using GameShared;

namespace GameClient.PushNotifications.Native
{
    [Serializable]
    public class AndroidLocalPushNotification : INativePushNotification, INativeLocalPushNotification
    {
        private string alertBody;
        private int applicationIconBadgeNumber;
        private DateTime alertDate;
        private bool hasAction;
        private string soundName;
        /// <summary>
        /// Starts as an empty string dictionary so SetValueInUserInfo works on a new instance; the
        /// setter can replace it with any IDictionary.
        /// </summary>
        private IDictionary userInfo = new Dictionary<string, string>();
        /// <summary>
        /// Stays -1 until an id is assigned; the Android factory assigns one.
        /// </summary>
        private int notificationId = -1;

        public AndroidLocalPushNotification()
        {
        }

        public string AlertBody
        {
            get { return alertBody; }
            set { alertBody = value; }
        }

        public int ApplicationIconBadgeNumber
        {
            get { return applicationIconBadgeNumber; }
            set { applicationIconBadgeNumber = value; }
        }

        public DateTime AlertDate
        {
            get { return alertDate; }
            set { alertDate = value; }
        }

        public bool HasAction
        {
            get { return hasAction; }
            set { hasAction = value; }
        }

        public string SoundName
        {
            get { return soundName; }
            set { soundName = value; }
        }

        public IDictionary UserInfo
        {
            get { return userInfo; }
            set { userInfo = value; }
        }

        public TimeSpan Delay
        {
            get
            {
                // Time left until the alert, negative once it has passed: an alert at 10:05 UTC
                // read at 10:00 gives five minutes. ToUniversalTime treats a date of unspecified
                // kind as local time.
                return AlertDate.ToUniversalTime() - DateTimeService.Current.UtcNow;
            }
        }

        public string AlertTitle
        {
            get
            {
                // Read from localization on each access, so every Android notification gets the
                // same title in the current language.
                return LocalizationService.Current.Get("GOT_CONQUEST", true);
            }
        }

        public int NotificationId
        {
            get { return notificationId; }
            set { notificationId = value; }
        }

        public void SetValueInUserInfo(string key, string value)
        {
            // Adds the key or overwrites its value.
            userInfo[key] = value;
        }
    }
}
