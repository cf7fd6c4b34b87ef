/*
 * Validates items that grant a BoostTable boost for a positive duration at a non-negative level.
 * Property mods belong on the granted boost, not on the item. BoostLevel decides whether the boost
 * may have mods: at level 0 it must have none, and at any other level it must have some. The
 * opposite check rejects a granted boost or a level on other types, and a duration too, except on
 * HarvestBoost items.
 */
namespace GameShared
{
	public class SetBoostTime : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			// HarvestBoost items may carry a BoostDuration, matching the exemption that
			// HarvestBoost gives SetBoostTime.
			if (item.BoostDuration != 0 && item.ItemType!="HarvestBoost")
			{
				ec.Add("Only Boost items are allowed to have a boost duration");
			}

			if (item.BoostGranted != DataID.Invalid)
			{
				ec.Add("Only Boost items are allowed to have a boost granted DID");
			}

			if (item.BoostLevel != 0)
			{
				ec.Add("Only Boost items are allowed to have a boost granted Level");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (item.BoostLevel < 0)
			{
				ec.Add("Boost Level can't be negative!");
			}

			if (0 >= item.BoostDuration)
			{
				ec.Add("Boost items must have a duration");
			}

			// The table is fetched once and reused for the item check and both boost checks below.
			// The item is looked up by DID.ID, and the boost by its DataID.
			PropertyModderTable boostPropertyModderTable = StaticDataProvider.Get<PropertyModderTable>();
			if (boostPropertyModderTable.Contains(item.DID.ID))
			{
				ec.Add("Boost items shouldn't have property mods on them. The property mods should be on the boost granted by the item.");
			}

			if (!item.BoostGranted.IsValid())
			{
				ec.Add("Boost items are required to have a Boost Granted DID");
			}
			else
			{
				BoostTable boostTable = StaticDataProvider.Get<BoostTable>();
				if (!boostTable.Contains(item.BoostGranted))
				{
					ec.Add(string.Format("Boost item is granting an invalid boost [{0}]", item.BoostGranted.Name));
				}

				if (item.BoostLevel == 0)
				{
					// it doesn't give a boost, it should not give property mods
					if (boostPropertyModderTable.Contains(item.BoostGranted))
					{
						ec.Add(string.Format("Boost item has no boost level, but the associated boost [{0}] mods some properties.", item.BoostGranted.Name));
					}
				}
				else
				{
					// it does give a boost, there should be property mods on the boost
					if (!boostPropertyModderTable.Contains(item.BoostGranted))
					{
						ec.Add(string.Format("Boost item has a boost level, but the associated boost [{0}] doesn't mod any properties.", item.BoostGranted.Name));
					}
				}

			}
		}
	} 
}
