/*
 * Local notification announcing that research in a building is complete. It tracks two IDs, the
 * building and the research entry, and both must be present in user info for the restoring
 * constructor to succeed. The creating constructor checks that both entries exist, then builds
 * localized text from the building and tech names. UpdateNativeNotification takes the alert date
 * from the research entry alone and writes both IDs back into user info.
 */
using System;

using GameClient.PushNotifications.Native;

namespace GameClient.PushNotifications
{
    public class BuildingResearchPushNotification : GamePushNotification
    {
        private static readonly string BuildingIIDKey = "BuildingIID";
        /// <summary>
        /// Second user info key; both this one and BuildingIIDKey are written on every update.
        /// </summary>
        private static readonly string ResearchModelEntryIIDKey = "ResearchModelEntryIID";

        public long BuildingIID;
        public long ResearchModelEntryIID;

        public BuildingResearchPushNotification(INativePushNotification notification) : base (notification)
        {
            if (!notification.UserInfo.Contains(BuildingIIDKey))
                throw new ArgumentException("Failed to find Building Server ID for Building Research Notification Message.");

            if (!notification.UserInfo.Contains(ResearchModelEntryIIDKey))
                throw new ArgumentException("Failed to find ResearchModelEntry ID for Building Research Notification Message.");

            // Both values are parsed as longs and throw on text that is not numeric.
            BuildingIID = Convert.ToInt64(notification.UserInfo[BuildingIIDKey]);
            ResearchModelEntryIID = Convert.ToInt64(notification.UserInfo[ResearchModelEntryIIDKey]);
            UpdateNativeNotification();
        }

        public BuildingResearchPushNotification(long buildingIID, long researchIID)
        {
            BuildingIID = buildingIID;
            ResearchModelEntryIID = researchIID;
            BuildingModelEntry buildingEntry = BuildingModel.Current.GetBuildingModelEntryFromIID(buildingIID);
            if (buildingEntry == null)
                throw new ArgumentException("Attempting to Create Building Research Notification but passed an invalid building id.");

            // The research entry is looked up by its own ID, independent of the building entry.
            ResearchModelEntry researchEntry = ResearchModel.Current.GetResearchModelEntryFromIID(ResearchModelEntryIID);
            if (researchEntry == null)
                throw new ArgumentException("Attempting to Create Building Research Notification but passed an invalid research id.");

            AbstractPushNotificationFactory factory = NotificationService.Current.NotificationFactory;
            // Assigned before UpdateNativeNotification, which casts it to a local notification.
            nativeNotification = factory.GenerateNative(GenerateArgsFromBuildingAndResearch(buildingEntry, researchEntry));
            UpdateNativeNotification();
        }

        private LocalPushNotificationArgs GenerateArgsFromBuildingAndResearch(BuildingModelEntry building, ResearchModelEntry research)
        {
            // The body format takes the building name and the tech name as its two arguments.
            return new LocalPushNotificationArgs()
            {
                fireDate = DateTime.Now,
                alertAction = LocalizationService.Current.Get("NOTIFICATION_RESEARCH_COMPLETE_ACTION"),
                alertBody = String.Format(LocalizationService.Current.Get("NOTIFICATION_RESEARCH_COMPLETE_BODY"), LocalizationService.Current.Get(building.BuildingStaticData.Name), LocalizationService.Current.Get(research.TechStaticData.Name)),
                iconBadgeNumber = 1,
                hasAction = true,
                soundName = "default"
            };
        }

        public override void UpdateNativeNotification()
        {
            base.UpdateNativeNotification();
            INativeLocalPushNotification localNotification = (INativeLocalPushNotification)nativeNotification;

            // Only the research entry is consulted here; unlike the other building notifications,
            // a missing building does not throw during update.
            ResearchModelEntry re = ResearchModel.Current.GetResearchModelEntryFromIID(ResearchModelEntryIID);
            // The alert date is the in-progress research finish time in local time; it is
            // DateTime.MinValue when the entry is gone or nothing is being researched.
            if (re != null && re.ResearchInProgress != null)
            {
                localNotification.AlertDate = re.ResearchInProgress.finish_time.ToLocalTime();
            }
            else
            {
                localNotification.AlertDate = DateTime.MinValue;
            }
            // Storing both IDs lets the restoring constructor pass its two key checks later.
            localNotification.SetValueInUserInfo(BuildingIIDKey, BuildingIID.ToString());
            localNotification.SetValueInUserInfo(ResearchModelEntryIIDKey, ResearchModelEntryIID.ToString());
        }
    }
}
