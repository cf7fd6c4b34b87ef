// Stands in for the Android local-notifications Unity plugin (global static class AndroidLocalNotifications), which
// schedules notifications through the Android alarm manager. There is no Android here: a scheduled notification is
// kept in memory until it is cancelled, and nothing is ever shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AndroidLocalNotifications
{
    /// <summary>A notification as it was scheduled.</summary>
    public sealed class ScheduledNotification
    {
        public int Id;
        public DateTime FireTimeUtc;
        public string Title;
        public string Message;
        public Color32 BackgroundColor;
        public bool Sound;
        public bool Vibrate;
        public bool Lights;
        public string BigIcon;
        public string SmallIcon;
    }

    static readonly Dictionary<int, ScheduledNotification> s_Scheduled = new Dictionary<int, ScheduledNotification>();

    /// <summary>Schedules (or replaces) the notification with this id, to fire after the delay.</summary>
    public static void SendNotification(int id, TimeSpan delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string smallIcon = "")
    {
        lock (s_Scheduled)
        {
            s_Scheduled[id] = new ScheduledNotification
            {
                Id = id,
                FireTimeUtc = DateTime.UtcNow + delay,
                Title = title,
                Message = message,
                BackgroundColor = bgColor,
                Sound = sound,
                Vibrate = vibrate,
                Lights = lights,
                BigIcon = bigIcon,
                SmallIcon = smallIcon,
            };
        }
    }

    public static void CancelNotification(int id)
    {
        lock (s_Scheduled)
        {
            s_Scheduled.Remove(id);
        }
    }
}
