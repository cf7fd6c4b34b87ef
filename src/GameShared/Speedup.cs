/*
 * A speedup item needs a positive SpeedupAmount, a SpeedupType listed in
 * ReservedDataID.ValidSpeedups, and the reserved item bag. Every other type must have an invalid
 * SpeedupType and an amount of 0.
 */
namespace GameShared
{
	public class Speedup : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (item.SpeedupType.IsValid())
			{
				ec.Add(string.Format("SpeedupType is only valid for speedup items. Found {0}", item.SpeedupType.Name));
			}

			if (item.SpeedupAmount != 0)
			{
				ec.Add(string.Format("SpeedupAmount must be 0 for a nonSpeedup item. Found {0}", item.SpeedupAmount));
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (item.SpeedupAmount <= 0)
			{
				ec.Add(string.Format("A valid speedup item must have a positive SpeedupAmount. Found {0} instead.", item.SpeedupAmount));
			}

			// An invalid SpeedupType and a valid but unlisted one fail the same way. This message
			// formats the DataID itself, not its Name.
			if (!ReservedDataID.ValidSpeedups.Contains(item.SpeedupType))
			{
				ec.Add(string.Format("Must enter a valid SpeedupType from the pre-existing speedup types. Found {0} instead.", item.SpeedupType));
			}

			if (!item.DefaultBag.Equals(ReservedDataID.ItemBag))
			{
				ec.Add(string.Format("A valid speedup must be in the 'item' bag. This one is in {0} instead.", item.DefaultBag.Name));
			}

		}
	}
}
