using System;
using System.Collections.Generic;
using GameShared.Combat;
using GameShared;
using Newtonsoft.Json;

namespace GameShared
{
	//static resource class
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraImporters(new Type[] { 
		typeof(PropertyModderTable),
		typeof(SoundAssociationTable),
		typeof(BuildingPowerTable)
	})]
	public class BuildingTable : StaticDataObjectTable<Building>, IAssetBundleManifestGenerator
	{
		// you can use this to look up the available buildings by building bag
		private Dictionary<DataID, System.Collections.ObjectModel.ReadOnlyCollection<DataID>> platformTypeToAvailableBuildingList = null;

		/// <summary>
		/// Builds lookup dictionary used to find buildings with a certain platform type.
		/// </summary>
		private void BuildPlatformTypeToAvailableBuildingList()
		{
			// Built lazily on first lookup and never rebuilt, so objects added later are not seen.
			Dictionary<DataID, List<DataID>> lookup = new Dictionary<DataID, List<DataID>>();

			// create a dictionary that maps all the buildings to their platform types
			foreach (KeyValuePair<long, Building> building in this.Objects)
			{
				DataID buildingDID = DataIDService.Current.GetDataIDByID(building.Key);
				lookup.FindOrCreate(building.Value.PlatformType).Add(buildingDID);
			}

			// convert the lists into readonly collections
			platformTypeToAvailableBuildingList = new Dictionary<DataID, System.Collections.ObjectModel.ReadOnlyCollection<DataID>>();
			foreach (KeyValuePair<DataID, List<DataID>> keyValuePair in lookup)
			{
				platformTypeToAvailableBuildingList.Add(keyValuePair.Key, keyValuePair.Value.AsReadOnly());
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<DataID> GetAvailableBuildingsForPlatformType(DataID platformType)
		{
			if (this.platformTypeToAvailableBuildingList == null)
			{
				this.BuildPlatformTypeToAvailableBuildingList();
			}

			System.Collections.ObjectModel.ReadOnlyCollection<DataID> toReturn = null;
			if (!platformTypeToAvailableBuildingList.TryGetValue(platformType, out toReturn))
			{
				// if there are no buildings of this platform type, return an empty list
				toReturn = (new List<DataID>()).AsReadOnly();
				// The empty result is cached too, so repeated misses skip the lookup work.
				platformTypeToAvailableBuildingList.Add(platformType, toReturn);
			}

			// filter out all of the buildings that don't have level 1 of their prefab...
			List<DataID> toReturnList = new List<DataID>();
			// Asset availability can change at runtime, so this filter runs on every call and is
			// not cached.
			foreach (DataID bID in toReturn)
			{
				Building b = Get((long)bID);
				if (AssetUtils.HasAsset(b.GetPrefabForLevel(1)))
				{
					toReturnList.Add(bID);
				}
			}

			// it's important that't we do this *after* caching it, because only the assetutils knows about what has downloaded
			return toReturnList.AsReadOnly();
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			// The castle is required and must use the fixed bag; Building.Verify only checks that
			// the bag is one of the two.
			Building castle = Get((long)ReservedDataID.Castle);
			if (castle == null)
			{
				ec.Add(String.Format("Missing required {0}!", ReservedDataID.Castle.Name));
			}
			else 
			{
				if (castle.PlatformType != ReservedDataID.BuildingBagFixed)
				{
					ec.Add(String.Format("{0} must be set to PlatformType {1}, but it's set to {2} instead!", castle.DID.Name, "buildingFixed", castle.PlatformType.Name));
				}
			}

			foreach (Building b in this.Objects.Values)
			{
				for (int level = 0; level < b.BuildingRequirements.Count; level++)
				{
					for (int index = 0; index < b.BuildingRequirements[level].Count; index++)
					{
						// Invalid entries are the "no requirement at this level" placeholders from
						// the secondary progression.
						if (!DataID.Invalid.Equals(b.BuildingRequirements[level][index].Building))
						{
							b.BuildingRequirements[level][index].Verify(ec, this);
						}
					}
				}
			}
		}
		
		// Returns the first match in dictionary order; if several buildings produce the same
		// currency, which one you get is not defined.
		public Building GetProducingBuildingForCurrency(DataID currency)
		{
			// not going to get too clever here, and a binary search would require us to add more complexity to the way static data tables work
			// it's linear search for now
			foreach (Building building in this.Objects.Values)
			{
				if (currency.Equals(building.CurrencyTypeProduced))
				{
					return building;
				}
			}

			return null;
		}
	}
}
