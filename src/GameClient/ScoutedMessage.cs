/*
 * Turns a ScoutingTargetEvent, which reports that the local player was scouted, into a
 * message-center entry. UpdateMessage looks up the scouting player in the event's metadata owners
 * and puts that player's name into both the localized header and the body.
 */
using System;
using GameShared;
using GameShared.Player;

namespace GameClient
{
    public class ScoutedMessage : Message<ScoutingTargetEvent>
    {
        private const string SCOUTED_IMG = "icon_message_center_scout_def_loss.png";

        public ScoutedMessage(ScoutingTargetEvent eventData)
            : base(eventData)
        {
        }

        public override PanelType PanelType
        {
            get
            {
                return PanelType.MessageScouted;
            }
        }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;

            // The scouter must be in the metadata owners; there is no fallback when it is missing.
            var attacker = EventData.Metadata.Owners[EventData.Scouter];
            Subject = String.Format(LocalizationService.Current.Get("SCOUTED_MESSAGE_HEADER", true), attacker.Player.Name);
            PreviewIcon = SCOUTED_IMG;
            Preview = String.Format(LocalizationService.Current.Get("SCOUTED_MESSAGE_BODY", true), attacker.Player.Name);
        }
    }
}
