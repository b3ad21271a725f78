using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using FenvaLin.Player;
using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    // Local notifications (bike upgrade or training done) are scheduled only when the player allows them.
    public class LibsNotificationTests
    {
        [Fact]
        public void NotificationsAreScheduledOnlyWhenAllowedAndCarryTheirKind()
        {
            Engine.Reset();
            NotificationManager.CancelAll();
            GameDataManager.Instance.TicketsStaticData = new List<TicketsStaticData> { new TicketsStaticData() };
            var state = new PlayerStateData();
            PlayerProfile.Instance.PlayerStateData = state;

            state.PushNotificationsOn = false;
            LocalNotificationManager.ScheduleLocalNotification("Bike ready", 7, TimeSpan.FromHours(2), true);
            Assert.Empty(NotificationManager.Scheduled);

            state.PushNotificationsOn = true;
            LocalNotificationManager.ScheduleLocalNotification("Bike ready", 7, TimeSpan.FromHours(2), true);
            LocalNotificationManager.ScheduleLocalNotification("Training done", 7, TimeSpan.FromMinutes(30), false);
            Assert.Equal(new[] { (0, NotificationIcon.BikeUpgrade, "Bike ready", TimeSpan.FromHours(2)), (1, NotificationIcon.Training, "Training done", TimeSpan.FromMinutes(30)) },
                NotificationManager.Scheduled.Select(n => (n.Id, n.SmallIcon, n.Message, n.Delay)));

            LocalNotificationManager.CancelLocalNotifications();
            Assert.Empty(NotificationManager.Scheduled);
        }
    }
}
