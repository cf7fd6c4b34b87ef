/*
 * Local notification that keeps its fields in PlayerPrefs, each under a key made from
 * "EditorNotification_", the instance's Guid and the field name, so it can be rebuilt later from
 * the Guid alone. A new instance gets a fresh Guid and writes only a "_type" key at once; the
 * fields reach PlayerPrefs only when Save runs. The Guid constructor reads them back through Load,
 * and Clear deletes them, so a caller must Save before another instance can load the values.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json;
using UnityEngine;

namespace GameClient.PushNotifications.Native
{
    public class MockLocalPushNotification : INativePushNotification, INativeLocalPushNotification
    {
        /// <summary>
        /// Identifies the stored record; every PlayerPrefs key for this notification contains it.
        /// </summary>
        private Guid guid;
        private string alertAction;
        private string alertBody;
        private DateTime alertDate;
        private int applicationIconBadgeNumber;
        private bool hasAction;
        private string soundName;
        private System.Collections.IDictionary userInfo;

        /// <summary>
        /// Writes the "_type" key with "Local" immediately; the fields stay in memory until Save.
        /// </summary>
        public MockLocalPushNotification()
        {
            guid = Guid.NewGuid();
            PlayerPrefs.SetString("EditorNotification_" + guid.ToString() + "_type", "Local");
        }

        /// <summary>
        /// Rebuilds an instance from the values a previous Save stored under the same Guid.
        /// </summary>
        public MockLocalPushNotification(Guid guid)
        {
            this.guid = guid;
            Load();
        }

        /// <summary>
        /// Missing keys fall back to empty strings, 0 and false; the date is read through
        /// PlayerPrefsExtensions.
        /// </summary>
        public void Load()
        {
            AlertAction = PlayerPrefs.GetString("EditorNotification_" + guid.ToString() +  "_AlertAction", string.Empty);
            AlertBody = PlayerPrefs.GetString("EditorNotification_" + guid.ToString() + "_AlertBody", string.Empty);
            ApplicationIconBadgeNumber = PlayerPrefs.GetInt("EditorNotification_" + guid.ToString() + "_ApplicationIconBadgeNumber", 0);
            AlertDate = PlayerPrefsExtensions.GetDateTime("EditorNotification_" + guid.ToString() + "_AlertDate");
            // HasAction is stored as an int, and any positive value reads as true.
            HasAction = PlayerPrefs.GetInt("EditorNotification_" + guid.ToString() + "_HasAction", 0) > 0;
            SoundName = PlayerPrefs.GetString("EditorNotification_" + guid.ToString() + "_SoundName", string.Empty);
            string userInfoJson = PlayerPrefs.GetString("EditorNotification_" + guid.ToString() + "_UserInfo", "{}");
            // A missing key gives "{}", so UserInfo becomes an empty Dictionary<string, string>
            // rather than keeping its old contents.
            UserInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(userInfoJson);
        }

        /// <summary>
        /// Overwrites whatever an earlier Save stored under this Guid.
        /// </summary>
        public void Save()
        {
            PlayerPrefs.SetString("EditorNotification_" + guid.ToString() + "_AlertAction", AlertAction);
            PlayerPrefs.SetString("EditorNotification_" + guid.ToString() + "_AlertBody", AlertBody);
            PlayerPrefs.SetInt("EditorNotification_" + guid.ToString() + "_ApplicationIconBadgeNumber", ApplicationIconBadgeNumber);
            PlayerPrefsExtensions.SetDateTime("EditorNotification_" + guid.ToString() + "_AlertDate", AlertDate);
            // Stored as 1 or 0 to match the int read in Load.
            PlayerPrefs.SetInt("EditorNotification_" + guid.ToString() + "_HasAction", HasAction ? 1 : 0);
            PlayerPrefs.SetString("EditorNotification_" + guid.ToString() + "_SoundName", SoundName);
            // User info is stored as indented JSON, which Load parses back into a string
            // dictionary.
            PlayerPrefs.SetString("EditorNotification_" + guid.ToString() + "_UserInfo", JsonConvert.SerializeObject(UserInfo, Formatting.Indented));
        }

        /// <summary>
        /// Deletes the stored field keys for this Guid; the in-memory values are unchanged.
        /// </summary>
        public void Clear()
        {
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_AlertAction");
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_AlertBody");
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_ApplicationIconBadgeNumber");
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_AlertDate");
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_HasAction");
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_SoundName");
            PlayerPrefs.DeleteKey("EditorNotification_" + guid.ToString() + "_UserInfo");
        }

        /// <summary>
        /// Lets a caller keep the Guid and later rebuild this notification with the Guid
        /// constructor.
        /// </summary>
        public Guid Guid
        {
            get { return guid; }
        }

        public string AlertAction
        {
            get { return alertAction;}
            set { alertAction = value; }
        }

        public string AlertBody
        {
            get { return alertBody; }
            set { alertBody = value; }
        }

        public DateTime AlertDate
        {
            get { return alertDate; }
            set { alertDate = value; }
        }

        public int ApplicationIconBadgeNumber
        {
            get { return applicationIconBadgeNumber; }
            set { applicationIconBadgeNumber = value; }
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

        public System.Collections.IDictionary UserInfo
        {
            get { return userInfo; }
            set { userInfo = value; }
        }

        public void SetValueInUserInfo(string key, string value)
        {
            // Adds the key or overwrites its value in the current dictionary, which after Load is
            // a string dictionary.
            userInfo[key] = value;
        }
	}
}
