/*
 * Local notification announcing that a building's harvest is ready. One constructor rebuilds it
 * from a native notification by parsing the building ID from user info. The other creates a new
 * native notification with localized building and currency names. Both then call
 * UpdateNativeNotification, which sets the alert date from the building's harvesting model and
 * stores the ID back in user info.
 */
using System;

using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
    public class BuildingHarvestPushNotification : GamePushNotification
    {
        /// <summary>
        /// User info key for the building ID, written on every update and read back by the
        /// restoring constructor.
        /// </summary>
        private static readonly string BuildingIIDKey = "BuildingIID";
        public long BuildingIID;

        public BuildingHarvestPushNotification(INativePushNotification notification) : base (notification)
        {
            if (!notification.UserInfo.Contains(BuildingIIDKey))
                throw new ArgumentException("Failed to find Building Server ID for Building Harvest Notification Message.");

            // Throws if the stored value is not numeric or does not fit in a long.
            BuildingIID = Convert.ToInt64(notification.UserInfo[BuildingIIDKey]);
            UpdateNativeNotification();
        }

        public BuildingHarvestPushNotification(long buildingIID)
        {
            BuildingIID = buildingIID;
            BuildingModelEntry buildingEntry = BuildingModel.Current.GetBuildingModelEntryFromIID(buildingIID);
            if (buildingEntry == null)
                throw new ArgumentException("Attempting to Create Building Harvest Notification but passed an invalid server id.");

            AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
            // Assigned before UpdateNativeNotification, which depends on it being a local
            // notification.
            nativeNotification = factory.GenerateNative(GenerateArgsFromBuilding(buildingEntry));
            UpdateNativeNotification();
        }

        private LocalPushNotificationArgs GenerateArgsFromBuilding(BuildingModelEntry building)
        {
            // The body format takes the building name and the name of the currency being
            // harvested; HarvestingModel is not null-checked here.
            return new LocalPushNotificationArgs()
            {
                fireDate = DateTime.Now,
                alertAction = LocalizationService.Current.Get("NOTIFICATION_HARVEST_READY_ACTION"),
                alertBody = String.Format(LocalizationService.Current.Get("NOTIFICATION_HARVEST_READY_BODY"), LocalizationService.Current.Get(building.BuildingStaticData.Name), LocalizationService.Current.Get(building.HarvestingModel.CurrEntry.CurrencyStaticData.Name)),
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
            // Updating after the building has left the model throws.
            if (buildingEntry == null)
                throw new NullReferenceException("Attempting to update a notification but it has gone missing.");

            // Unlike the crafting and training variants, there is no else branch: without a
            // harvesting model the alert date is left as it was.
            if (buildingEntry.HarvestingModel != null)
            {
                // Fires when the harvest is full, converted to local time.
                localNotification.AlertDate = buildingEntry.HarvestingModel.FullHarvestTime.ToLocalTime();
            }

            localNotification.SetValueInUserInfo(BuildingIIDKey, BuildingIID.ToString());
        }
    }
}
