/*
 * Wraps a local push notification that tells the player a building's production has finished,
 * linked to the building by its IID. The IID is stored under a fixed key in the notification's
 * user info. One constructor rebuilds the wrapper from an existing native notification by reading
 * that key. The other asks the notification service's factory for a new native notification for a
 * building that is still producing. Both constructors end with UpdateNativeNotification, which
 * looks the building up again, sets the alert date from the production finish time and writes the
 * IID back into user info.
 */
using System;
using GameClient.PushNotifications.Native;
using GameShared;
using Turbine;

namespace GameClient.PushNotifications
{
    public class BuildingCompletePushNotification : GamePushNotification
    {
        /// <summary>
        /// The key is shared by both directions: UpdateNativeNotification writes the IID under it
        /// and the native-notification constructor reads it back.
        /// </summary>
        private static readonly string BuildingIIDKey = "BuildingIID";
        public long BuildingIID;

        public BuildingCompletePushNotification(INativePushNotification notification)
            : base(notification)
        {
            // A native notification without this key cannot be tied to a building, so construction
            // fails instead of leaving BuildingIID at zero.
            if (!notification.UserInfo.Contains(BuildingIIDKey))
            {
                throw new ArgumentException("Failed to find Building Server ID for Building Complete Notification Message.");
            }

            // The stored value is a string, because UpdateNativeNotification writes
            // BuildingIID.ToString(), so it is parsed back to a long here.
            BuildingIID = Convert.ToInt64(notification.UserInfo[BuildingIIDKey]);
            UpdateNativeNotification();
        }

        public BuildingCompletePushNotification(long buildingIID)
        {
            BuildingIID = buildingIID;
            BuildingModelEntry building = BuildingModel.Current.GetBuildingModelEntryFromIID(buildingIID);

            if (building == null)
            {
                throw new ArgumentException("Attempting to Create Building Complete Notification but passed an invalid server id.");
            }

            // A notification is only created while production time remains: a missing
            // ProductionModel, or zero or negative seconds left, throws.
            if (building.ProductionModel == null || building.ProductionModel.SecondsRemaining <= 0.0f)
            {
                throw new InvalidOperationException("Attempting to Start a building notification when it's not currently upgrading.");
            }

            AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
            nativeNotification = factory.GenerateNative(GenerateArgsFromBuilding(building));

            UpdateNativeNotification();
        }

        private LocalPushNotificationArgs GenerateArgsFromBuilding(BuildingModelEntry building)
        {
            // The body fills the localized body format string with the building's localized name.
            return new LocalPushNotificationArgs
            {
                fireDate = DateTime.Now,
                alertAction = LocalizationService.Current.Get("NOTIFICATION_BUILDING_COMPLETE_ACTION", true),
                alertBody = String.Format(LocalizationService.Current.Get("NOTIFICATION_BUILDING_COMPLETE_BODY", true), LocalizationService.Current.Get(building.BuildingStaticData.Name, true)),
                iconBadgeNumber = 1,
                hasAction = true,
                soundName = "default"
            };
        }

        public override void UpdateNativeNotification()
        {
            base.UpdateNativeNotification();

            // The cast requires the wrapped native notification to be a local notification; any
            // other kind throws InvalidCastException.
            INativeLocalPushNotification notification = (INativeLocalPushNotification)nativeNotification;

            BuildingModelEntry building = BuildingModel.Current.GetBuildingModelEntryFromIID(BuildingIID);
            // The building must still exist in the current BuildingModel; if it has been removed,
            // the update throws.
            if (building == null)
            {
                throw new NullReferenceException("Attempting to update a notification but it has gone missing.");
            }

            // The finish time is held in UTC and converted to local time for the alert. With no
            // production model the alert date is set to DateTime.MinValue.
            if (building.ProductionModel != null)
            {
                notification.AlertDate = building.ProductionModel.FinishTimeUtc.ToLocalTime();
            }
            else
            {
                notification.AlertDate = DateTime.MinValue;
            }
           
            // Writing the IID back keeps the key present, so the native-notification constructor
            // can rebuild this wrapper later.
            notification.SetValueInUserInfo(BuildingIIDKey, BuildingIID.ToString());
        }
    }
}
