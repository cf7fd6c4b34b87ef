/*
 * Turns a ScoutReportEvent into a message-center entry with a localized header, a preview and a
 * fixed scout icon. If the event carries an error code, UpdateMessage shows the failure text and
 * stops early. Otherwise it names the scouted player, found through the event's metadata owners.
 */
using System;
using GameShared;
using GameShared.Player;
using Turbine;

namespace GameClient
{
    public class ScoutMessage : Message<ScoutReportEvent>
    {
        private const string SCOUT_IMG = "icon_message_center_scout_off_win.png";

        public ScoutMessage(ScoutReportEvent eventData)
            : base(eventData)
        {
        }

        public override PanelType PanelType
        {
            get
            {
                return PanelType.MessageScout;
            }
        }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;

            // check to see if the scout failed
            if (!string.IsNullOrEmpty(EventData.ErrorCode))
            {
                Subject = LocalizationService.Current.Get("SCOUT_MESSAGE_HEADER", true);
                Preview = LocalizationService.Current.Get("SCOUT_MESSAGE_FAILED", true);
                PreviewIcon = SCOUT_IMG;
                return;
            }

            var guid = EventData.Target;
            // The target must be in the metadata owners when the scout did not fail; this line
            // reads it by indexer with no fallback.
            var target = EventData.Metadata.Owners[guid];
            // With no format arguments, String.Format returns the header text with any doubled
            // braces unescaped.
            Subject = String.Format(LocalizationService.Current.Get("SCOUT_MESSAGE_HEADER", true));
            Preview = String.Format(LocalizationService.Current.Get("SCOUT_MESSAGE_BODY", true), target.Player.Name);
            PreviewIcon = SCOUT_IMG;
        }
    }
}
