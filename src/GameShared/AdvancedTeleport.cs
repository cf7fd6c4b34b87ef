/*
 * Compares an item's DID with a set holding only the reserved advanced-teleport ID. One check
 * reports an error when the DID is in the set, and the other reports an error when it is not.
 */
using System.Collections.Generic;

namespace GameShared
{
	public class AdvancedTeleport : ItemType
	{
		public static HashSet<DataID> ValidTeleportDataIDs = new HashSet<DataID>
		{
			ReservedDataID.AdvancedTeleportItem
		};

		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (ValidTeleportDataIDs.Contains(item.DID))
			{
				ec.Add("Item is a teleport item but not marked as such.");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			// Make sure it the item is a named teleport
			if (!ValidTeleportDataIDs.Contains(item.DID))
			{
				ec.Add("Item is not a teleport item but is marked as such.");
			}
		}
	}
}
