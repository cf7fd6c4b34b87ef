using System;
using System.Collections.Generic;

namespace GameClient.Allegiance
{
	/// <summary>
	/// Order: client player first, then other filled slots by level descending and name ignoring
	/// case, then empty slots, with locked slots last.
	/// </summary>
	public class AllegianceSlotbyLordLevelComparer : IComparer<AllegianceSlot>
	{
        public AllegianceSlotbyLordLevelComparer()
        {
        }

        public int Compare(AllegianceSlot a, AllegianceSlot b)
        {
            // Two slots with no player compare equal before any lock check.
            if (a.AllegiancePlayer == null && b.AllegiancePlayer == null)
            {
                return 0;
            }

            // Put locked slots at the bottom, then empty slots just above them. 
            if (a.SlotType == GameClient.SlotType.Locked)
            {
                return b.SlotType == GameClient.SlotType.Locked ? 0 : 1;
            }

            if (b.SlotType == GameClient.SlotType.Locked)
            {
                return -1;
            }

            // An empty Guid counts as an unfilled slot, like a null player.
            if (a.AllegiancePlayer == null || a.AllegiancePlayer.PlayerID == Guid.Empty)
            {
                return (b.AllegiancePlayer == null || b.AllegiancePlayer.PlayerID == Guid.Empty) ? 0 : 1;
            }

            if (b.AllegiancePlayer == null || b.AllegiancePlayer.PlayerID == Guid.Empty)
            {
                return -1;
            }

            // Client Player resides in the highest filled slot
            if (a.AllegiancePlayer.PlayerID == PlayerModel.Current.MyPlayer.PlayerId)
            {
                return -1;
            }

            if (b.AllegiancePlayer.PlayerID == PlayerModel.Current.MyPlayer.PlayerId)
            {
                return 1;
            }

            // Filled slots are sorted by lord level (higher levels at the top of list)
            if (a.AllegiancePlayer.Level < b.AllegiancePlayer.Level)
            {
                return 1;
            }

            if (a.AllegiancePlayer.Level > b.AllegiancePlayer.Level)
            {
                return -1;
            }

            // Filled slots with equal lord levels are sorted by player name
            return string.Compare(a.AllegiancePlayer.PlayerName, b.AllegiancePlayer.PlayerName, true);
        }
	}
}
