using Turbine.ComponentModel;

namespace GameClient.Allegiance
{
    /// <summary>
    /// Model representing one Allegiance Slot
    /// </summary>
    public class AllegianceSlot : NotificationObject
    {
        /// <summary>
        /// Defaults: slot type is the enum's zero value and unlock level 0 until set.
        /// </summary>
        SlotType slotType;
        int unlockLevel;
        public AllegianceSlot() : base() { }

        /// <summary>
        /// Create an AllegianceSlot object giving the SlotType and a player
        /// </summary>
        public AllegianceSlot(SlotType type, AllegiancePlayer player)
        {
            this.SlotType = type;
            this.AllegiancePlayer = player;
        }

        /// <summary>
        /// Create an AllegianceSlot object giving the SlotType and an unlock level
        /// </summary>
        public AllegianceSlot(SlotType type, int unlockLevel)
        {
            this.SlotType = type;
            this.UnlockLevel = unlockLevel;
        }

        /// <summary>
        /// Gets or sets the SlotType for this slot
        /// </summary>
        public SlotType SlotType
        {
            get { return slotType; }
            set { SetProperty(ref slotType, value, "SlotType"); }
        }

        /// <summary>
        /// Gets the boolean value of wether this slot is a liege slot
        /// </summary>
        public bool IsLiegeSlot { get { return slotType == GameClient.SlotType.LiegeOccupied || slotType == GameClient.SlotType.LiegeEmpty; } }

        /// <summary>
        /// Gets the boolean value of wether this slot is a vassal or retainer slot
        /// </summary>
        public bool IsVassalSlot { get { return slotType == GameClient.SlotType.VassalOccupied || slotType == GameClient.SlotType.VassalEmpty; } }

        /// <summary>
        /// Gets or sets the level required to unlock this slot
        /// </summary>
        public int UnlockLevel
        {
            get { return unlockLevel; }
            set { SetProperty(ref unlockLevel, value, "UnlockLevel"); }
        }


        /// <summary>
        /// Starts with a new player, not null, so bindings can read it before a player is assigned.
        /// </summary>
        AllegiancePlayer allegiancePlayer = new AllegiancePlayer();
        /// <summary>
        /// Gets or sets the AllegiancePlayer object for this slot, setting this
        /// object will not change the SlotType
        /// </summary>
        public AllegiancePlayer AllegiancePlayer
        {
            get { return allegiancePlayer; }
            set { SetProperty(ref allegiancePlayer, value, "AllegiancePlayer"); }
        }
    }
}
