/*
 * Builds the title, text and icon for scout notifications from localized strings: a report on a
 * scouting attempt, and a fixed-text notice for a scouting-target event.
 */
using GameShared;
using GameShared.Map;
using Turbine;

namespace GameClient
{
    public class ScoutReportNotificationModel : NotificationModel
    {
        public ScoutReportNotificationModel(ScoutReportEvent scoutEvent)
        {
            LocalizationService local = LocalizationService.Current;
            GameShared.Player.PlayerMetadata player = null;

            // may come back without metadata and a failed reason
            if (scoutEvent.Metadata != null)
            {
                // TryGetValue leaves player null when the target has no owner entry, so the name
                // below falls back to an empty string.
                scoutEvent.Metadata.Owners.TryGetValue(scoutEvent.Target, out player);
            }

            TitleText = local.Get("SCOUT_REPORT_TITLE");
            // A null or empty ErrorCode counts as success; the result text fills the first format
            // slot and the owner's name fills the second.
            DescText = string.Format(local.Get("SCOUT_REPORT_DESCRIPTION"), local.Get(string.IsNullOrEmpty(scoutEvent.ErrorCode) ? "SCOUT_REPORT_SUCCESS" : "SCOUT_REPORT_FAILURE"), player == null ? string.Empty : player.Player.Name);

            SpriteName = "icon_scout.png";
        }
    }

    public class ScoutingTargetNotificationModel : NotificationModel
    {
        public ScoutingTargetNotificationModel(ScoutingTargetEvent scoutEvent)
        {
            LocalizationService local = LocalizationService.Current;

            TitleText = local.Get("SCOUTING_NOTIFICATION_TITLE");
            DescText = local.Get("SCOUTING_NOTIFICATION_BODY");

            SpriteName = "icon_attack.png";
        }
    }
}
