/*
 * Local notification announcing that unit training in a building is complete. One constructor
 * restores it from a native notification by parsing the building ID from user info. The other
 * builds a new native notification with the localized building name and the trained unit's display
 * name. Both finish with UpdateNativeNotification, which sets the alert date from the training
 * state and stores the ID back in user info.
 */
using System;

using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
    public class BuildingTrainingPushNotification : GamePushNotification
    {
        /// <summary>
        /// User info key for the building ID as a decimal string, shared by the update and the
        /// restoring constructor.
        /// </summary>
        private static readonly string BuildingIIDKey = "BuildingIID";
        public long BuildingIID;

        public BuildingTrainingPushNotification(INativePushNotification notification) : base (notification)
        {
            if (!notification.UserInfo.Contains(BuildingIIDKey))
                throw new ArgumentException("Failed to find Building Server ID for Building Training Notification Message.");

            // Throws if the stored text is not a number that fits in a long.
            BuildingIID = Convert.ToInt64(notification.UserInfo[BuildingIIDKey]);
            UpdateNativeNotification();
        }

        public BuildingTrainingPushNotification(long buildingIID)
        {
            BuildingIID = buildingIID;
            BuildingModelEntry buildingEntry = BuildingModel.Current.GetBuildingModelEntryFromIID(buildingIID);
            if (buildingEntry == null)
                throw new ArgumentException("Attempting to Create Building Training Notification but passed an invalid server id.");

            AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
            // Assigned before UpdateNativeNotification, which casts it to a local notification.
            nativeNotification = factory.GenerateNative(GenerateArgsFromBuilding(buildingEntry));
            UpdateNativeNotification();
        }

        private LocalPushNotificationArgs GenerateArgsFromBuilding(BuildingModelEntry building)
        {
            // The body format receives the building name and the unit's FriendlyName;
            // TrainingModel is not null-checked here.
            return new LocalPushNotificationArgs()
            {
                fireDate = DateTime.Now,
                alertAction = LocalizationService.Current.Get("NOTIFICATION_TRAINING_COMPLETE_ACTION"),
                alertBody = String.Format(LocalizationService.Current.Get("NOTIFICATION_TRAINING_COMPLETE_BODY"), LocalizationService.Current.Get(building.BuildingStaticData.Name), LocalizationService.Current.Get(building.TrainingModel.UnitTraining.FriendlyName)),
                iconBadgeNumber = 1,
                hasAction = true,
                soundName = "default"
            };
        }

        public override void UpdateNativeNotification()
        {
            base.UpdateNativeNotification();
            INativeLocalPushNotification localNotification = (INativeLocalPushNotification)nativeNotification;

            BuildingModelEntry buildingEntry = BuildingModel.Current.GetBuildingModelEntryFromIID(BuildingIID);
            // A building missing from the model makes the update throw.
            if (buildingEntry == null)
                throw new NullReferenceException("Attempting to update a notification but it has gone missing.");

            // The alert date is the training finish time in local time; it is DateTime.MinValue
            // when units are already collectable or no training model exists.
            if (buildingEntry.TrainingModel != null)
            {
                if (buildingEntry.TrainingModel.CanCollect)
                    localNotification.AlertDate = DateTime.MinValue;
                else
                    localNotification.AlertDate = buildingEntry.TrainingModel.FinishTimeUtc.ToLocalTime();
            }
            else
            {
                localNotification.AlertDate = DateTime.MinValue;
            }

            // Rewritten on each update so the ID can be read back by the restoring constructor.
            localNotification.SetValueInUserInfo(BuildingIIDKey, BuildingIID.ToString());
        }
    }
}
