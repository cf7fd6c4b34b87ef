/*
 * A harvest-boost item needs a positive BoostDuration and a BoostBuilding that resolves, through
 * the BuildingTable, to a building that produces a currency. Other types may not set
 * BoostBuilding.
 */
namespace GameShared
{
	public class HarvestBoost : ItemType
	{
		public void VerifyItemDoesNotMatchAction(Item item, ErrorCollector ec)
		{
			if (item.BoostBuilding.IsValid())
			{
				ec.Add("Only HarvestBoost items are allowed to have a BoostBuilding");
			}

			// A non-zero BoostDuration is still allowed on SetBoostTime items, which use the same
			// field.
			if (item.BoostDuration != 0 && item.ItemType!="SetBoostTime")
			{
				ec.Add("Only Boost items are allowed to have a boost duration");
			}
		}

		public void VerifyItemMatchesAction(Item item, ErrorCollector ec)
		{
			if (!item.BoostBuilding.IsValid())
			{
				ec.Add("HarvestBoost items are required to have a BoostBuilding");
			}
			else
			{
				// This is reached only when the DID is valid. The lookup can still return null for
				// a valid ID that is missing from the table.
				BuildingTable buildingTable = StaticDataProvider.Get<BuildingTable>();
				Building building = buildingTable.Get(item.BoostBuilding.ID);
				if (building == null)
				{
					ec.Add(string.Format("BoostBuilding must reference a building object, found [{0}]", item.BoostBuilding.Name));
				}
				else if(!building.CurrencyTypeProduced.IsValid())
				{
					ec.Add("BoostBuilding must be a currency producer");
				}
			}

			if (0 >= item.BoostDuration)
			{
				ec.Add("HarvestBoost items must have a positive BoostDuration");
			}
		}
	} 
}
