/*
 * Local notification announcing that a building's crafting is complete. One constructor rebuilds
 * the object from a native notification by reading the building ID from its user info. The other
 * creates a new native notification with localized text from the current building model. Both end
 * in UpdateNativeNotification, which derives the alert date from the crafting state and writes the
 * ID back into user info.
 */
using System;

using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
    public class BuildingCraftingPushNotification : GamePushNotification
    {
        /// <summary>
        /// User info key for the building ID, stored as a decimal string by
        /// UpdateNativeNotification and parsed by the restoring constructor.
        /// </summary>
        private static readonly string BuildingIIDKey = "BuildingIID";
        public long BuildingIID;

        public BuildingCraftingPushNotification(INativePushNotification notification) : base (notification)
        {
            if (!notification.UserInfo.Contains(BuildingIIDKey))
                throw new ArgumentException("Failed to find Building Server ID for Building Crafting Notification Message.");

            // Convert.ToInt64 throws on text that is not a number or does not fit in a long.
            BuildingIID = Convert.ToInt64(notification.UserInfo[BuildingIIDKey]);
            UpdateNativeNotification();
        }

        public BuildingCraftingPushNotification(long buildingIID)
        {
            BuildingIID = buildingIID;
            BuildingModelEntry buildingEntry = BuildingModel.Current.GetBuildingModelEntryFromIID(buildingIID);
            if (buildingEntry == null)
                throw new ArgumentException("Attempting to Create Building Crafting Notification but passed an invalid server id.");

            AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
            // nativeNotification has to be assigned before UpdateNativeNotification, which casts
            // it and writes into it.
            nativeNotification = factory.GenerateNative(GenerateArgsFromBuilding(buildingEntry));
            UpdateNativeNotification();
        }

        private LocalPushNotificationArgs GenerateArgsFromBuilding(BuildingModelEntry building)
        {
            // The body format receives the localized building name and the crafted item's name as
            // its two arguments; the alert date is then set by UpdateNativeNotification.
            return new LocalPushNotificationArgs()
            {
                fireDate = DateTime.Now,
                alertAction = LocalizationService.Current.Get("NOTIFICATION_CRAFTING_COMPLETE_ACTION"),
                alertBody = String.Format(LocalizationService.Current.Get("NOTIFICATION_CRAFTING_COMPLETE_BODY"), LocalizationService.Current.Get(building.BuildingStaticData.Name), LocalizationService.Current.Get(building.CraftingModel.ItemCrafting.Name)),
                iconBadgeNumber = 1,
                hasAction = true,
                soundName = "default"
            };
        }

        public override void UpdateNativeNotification()
        {
            base.UpdateNativeNotification();
            // The cast assumes a local notification; any other native type throws
            // InvalidCastException.
            INativeLocalPushNotification localNotification = (INativeLocalPushNotification)nativeNotification;

            BuildingModelEntry buildingEntry = BuildingModel.Current.GetBuildingModelEntryFromIID(BuildingIID);
            // A building removed from the model after scheduling makes every update throw.
            if (buildingEntry == null)
                throw new NullReferenceException("Attempting to update a notification but it has gone missing.");

            // The alert date is the crafting finish time in local time; it is DateTime.MinValue
            // when the result is already collectable or no crafting exists.
            if (buildingEntry.CraftingModel != null)
            {
                if (buildingEntry.CraftingModel.CanCollect)
                    localNotification.AlertDate = DateTime.MinValue;
                else
                    localNotification.AlertDate = buildingEntry.CraftingModel.FinishTimeUtc.ToLocalTime();
            }
            else
            {
                localNotification.AlertDate = DateTime.MinValue;
            }

            // Rewritten on each update so the ID survives a round trip through the native layer.
            localNotification.SetValueInUserInfo(BuildingIIDKey, BuildingIID.ToString());
        }
    }
}
