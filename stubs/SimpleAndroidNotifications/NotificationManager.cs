// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications), a plain service stand-in: nothing is
// shown; a scheduled notification is kept in NotificationManager.Scheduled (stand-in only), replacing the one of the
// same id as the device's alarm does, and CancelAll empties it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        BikeUpgrade,
        Training
    }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public bool Sound;
        public bool Vibrate;
        public bool Light;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;
    }

    public static class NotificationManager
    {
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

        public static int SendCustom(NotificationParams notificationParams)
        {
            Scheduled.RemoveAll(n => n.Id == notificationParams.Id);
            Scheduled.Add(notificationParams);
            return notificationParams.Id;
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
        }
    }
}
