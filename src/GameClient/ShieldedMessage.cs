/*
 * Turns a PvPShieldedEvent into a battle-report entry whose preview key says the defender was
 * shielded. UpdateMessage exposes the attacker and defender metadata for binding, looked up in the
 * event's metadata owners.
 */
using GameShared;
using GameShared.Player;
using Turbine;

namespace GameClient
{
    class ShieldedMessage : Message<PvPShieldedEvent>
    {
        private PlayerMetadata attacker;
        private PlayerMetadata defender;

        public ShieldedMessage(PvPShieldedEvent e)
            : base(e)
        {
        }

        public override PanelType PanelType
        {
            get
            {
                return PanelType.MessagePvPShielded;
            }
        }

        public PlayerMetadata Attacker
        {
            get { return attacker; }
            set
            {
                SetProperty(ref attacker, value, "Attacker");
            }
        }

        public PlayerMetadata Defender
        {
            get { return defender; }
            set
            {
                SetProperty(ref defender, value, "Defender");
            }
        }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;
            Subject = "BATTLE_REPORT";
            // Subject and Preview are raw key text and are not localized here.
            Preview = "PLAYER_SHIELDED";

            PlayerMetadata a;
            // Only the first attacker is used, so the attacker list must have at least one entry.
            // If the owner lookup fails, Attacker is set to null.
            EventData.Metadata.Owners.TryGetValue(EventData.Attacker[0], out a);
            Attacker = a;

            PlayerMetadata d;
            // A defender missing from the owners leaves Defender null.
            EventData.Metadata.Owners.TryGetValue(EventData.Defender, out d);
            Defender = d;
        }
    }
}
