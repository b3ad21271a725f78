/*
 * Schedules Android local notifications for the unfinished training and the unfinished bike
 * upgrade that will finish soonest. NotificationScheduler picks, in each list, the entry with the
 * fewest remaining seconds and turns those seconds into a TimeSpan. It then builds a localized
 * message carrying the cyclist's name and hands both to LocalNotificationManager, which sends only
 * while push notifications are on in the player state. Training notifications always use id 1 and
 * upgrade notifications id 0, so each kind reuses a single id. When neither list has unfinished
 * work, all notifications are canceled, and nothing happens at all while the mandatory tutorial
 * runs.
 */
using System;
using System.Linq;
using Mono.Data.Sqlite;
using Assets.SimpleAndroidNotifications;
using System.Collections.Generic;
using FenvaLin.Localization;
using FenvaLin.Training;
using ActiveCyclistStates;
using UnityEngine;
using NotificationManager = Assets.SimpleAndroidNotifications.NotificationManager;
using Selrolor.FenvaLin;
using FenvaLin.ActiveCyclistStates;

public class LocalNotificationManager
{
    public static void ScheduleLocalNotification(string message, int cyclistId, TimeSpan delayToLaunch, bool isBikeUpgrade) 
    {
        // With push notifications off, nothing is sent, but notifications already pending are not
        // canceled here.
        if (Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn) 
        {
            // Register notif.
            var notificationParams = new NotificationParams
            {
                Id = isBikeUpgrade ? 0 : 1,
                Delay = delayToLaunch,
                Title = "Velo Champions - official game",
                Message = message,
                Sound = false,
                Vibrate = true,
                Light = true,
                SmallIcon = isBikeUpgrade? NotificationIcon.BikeUpgrade : NotificationIcon.Training,
                SmallIconColor = new Color(1f, 0.75f, 0f),
                LargeIcon = "app_icon"
            };

            // The parameters give the notification a one-second-free delay of delayToLaunch,
            // vibration and light without sound, and an icon chosen by isBikeUpgrade.
            NotificationManager.SendCustom(notificationParams);
        }

    }

    public static void ClearLocalNotifications() {
    }

    public static void CancelLocalNotifications() {
        NotificationManager.CancelAll();
    }
}



public static class NotificationScheduler
{
    public static void RescheduleLocalNotification()
    {
        // Check if tutorial is running
        if (TutorialController.IsMandatoryTutorialInProgress())
        {
            // Returning here leaves any existing notifications untouched.
            return;
        }
        
        TrainingManager trainingManager = Singleton<TrainingManager>.Instance;
        BikeManager bikeManager = Singleton<BikeManager>.Instance;

        // This stays true only when neither the training branch nor the upgrade branch schedules
        // anything.
        bool noNotifications = true;

        // First schedule notifications for trainings (there is only one training notification)
        var trainings = trainingManager.GetCurrentTrainings();
        // Test if there are any training in progress.
        if (trainings != null && trainings.Count > 0)
        {
            var nonFinishedTrainings = trainings.FindAll(t => t.RemainingTimeInSeconds>0);
            if(nonFinishedTrainings!=null && nonFinishedTrainings.Count>0)
            {
                // OrderBy is ascending, so the first element is the training with the least time
                // left; ties keep list order.
                var firstTrainingToFinish  = nonFinishedTrainings.OrderBy(t => t.RemainingTimeInSeconds).ToList()[0];
                // The seconds are split into days, hours, minutes and seconds. For example, 90061
                // s gives 90061/86400 = 1 day, 25 % 24 = 1 hour, 1501 % 60 = 1 minute and 90061 %
                // 60 = 1 second.
                TimeSpan remainingTimeSpan = new TimeSpan(firstTrainingToFinish.RemainingTimeInSeconds / 86400, (firstTrainingToFinish.RemainingTimeInSeconds / 3600) % 24, (firstTrainingToFinish.RemainingTimeInSeconds / 60) % 60, firstTrainingToFinish.RemainingTimeInSeconds % 60);
                CyclistStaticData cyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == firstTrainingToFinish.CyclistId);
                // The {1} placeholder in the localized text is replaced with the cyclist's name.
                string messageToSend = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TRAINING_LOCAL_NOTIFICATION").Replace("{1}", cyclist.Name);
                LocalNotificationManager.ScheduleLocalNotification(messageToSend, cyclist.CyclistId, remainingTimeSpan, false);
                noNotifications = false;
            }
        }
            
        // Now upgrades
        List<BikeUpgradeData> upgrades = bikeManager.GetOngoingUpgrades();
        if (upgrades.Count > 0)
        {
            var nonFinishedUpgrades = upgrades.FindAll(u => u.RemainingTimeInSeconds >0 );
            if(nonFinishedUpgrades!=null && nonFinishedUpgrades.Count>0)
            {
                // Upgrades use the same soonest-first choice as trainings; here the cyclist id
                // comes from GetCyclistId.
                var firstUpgradeToFinish = nonFinishedUpgrades.OrderBy(u => u.RemainingTimeInSeconds).ToList()[0];
                TimeSpan remainingTimeSpan = new TimeSpan(firstUpgradeToFinish.RemainingTimeInSeconds / 86400, (firstUpgradeToFinish.RemainingTimeInSeconds / 3600) % 24, (firstUpgradeToFinish.RemainingTimeInSeconds / 60) % 60, firstUpgradeToFinish.RemainingTimeInSeconds % 60);
                CyclistStaticData cyclist = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == firstUpgradeToFinish.GetCyclistId());
                string messageToSend = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BIKEUPGRADE_LOCAL_NOTIFICATION").Replace("{1}", cyclist.Name);
                LocalNotificationManager.ScheduleLocalNotification(messageToSend, cyclist.CyclistId, remainingTimeSpan, true);
                noNotifications = false;
            }
        }

        // Canceling happens only when nothing was scheduled. If just one kind was scheduled, a
        // pending notification of the other kind is left as it was.
        if(noNotifications)
        {
            LocalNotificationManager.ClearLocalNotifications();
            LocalNotificationManager.CancelLocalNotifications();
        }
    }
}
