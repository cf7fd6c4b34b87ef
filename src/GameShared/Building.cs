/*
 * Defines one building type read from a worksheet row. Most per-level values (prefabs, upgrade
 * time, costs, production rate, capacity) are stored as DataIDs that point into the shared
 * ProgressionTable, not as the values themselves. ReadFromExcelWorksheet builds the cost list, the
 * action list, the optional production pair and the per-level building requirements. Verify then
 * checks these against the item, calculation and progression tables. The level getters turn a
 * one-based building level into the progression's zero-based index. The bundling methods walk the
 * prefab progressions and pair each prefab name with an asset bundle name.
 */
using System;
using System.Collections.Generic;
using GameShared.Combat;
using GameShared;
using Newtonsoft.Json;


namespace GameShared
{
	//static resource class
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(new string[] {
		WOOD_COST,
		FOOD_COST,
		STONE_COST,
		IRON_COST,
		"{{Use \\d+}}",
		COL_CURRENCY_PROD_TYPE,
		COL_PRODUCTION_PROGRESSION,
		COL_TROOP_TYPE_TRAINED,
		COL_REQUIRED_BUILDING_PROGRESSION,
		"{{Special Cost DID \\d+}}",
		"{{Special Cost Progression \\d+}}"
	})]
	public class Building : StaticDataObject, IAssetBundleManifestExtraEntryGenerator
	{
		// Column headers read by hand in ReadFromExcelWorksheet rather than through
		// WorksheetField; the same strings are also listed in the WorksheetExtraHeaders attribute
		// above.
		private const string WOOD_COST = "Wood Cost";
		private const string FOOD_COST = "Food Cost";
		private const string STONE_COST = "Stone Cost";
		private const string IRON_COST = "Iron Cost";
		// Patterns containing \\d+ stand for numbered column families, and GetCollection reads
		// each family as a list of strings.
		private const string ACTIONS = "{{Use \\d+}}";
		private const string SPECIALCOSTDID = "{{Special Cost DID \\d+}}";
		private const string SPECIALCOSTPROGRESSION = "{{Special Cost Progression \\d+}}";
		private const string COL_CURRENCY_PROD_TYPE = "Currency Type Produced";
		private const string COL_PRODUCTION_PROGRESSION = "Currency Production Rate Progression";
		private const string COL_TROOP_TYPE_TRAINED = "Troop Type Trained";
		private const string COL_REQUIRED_BUILDING_PROGRESSION = "Required Building Progression";


		public Building()
		{
		}

		[JsonProperty()]
		[WorksheetField("Name")]
		public string Name
		{
			get;
			private set;
		}
		
		[JsonProperty()]
		[WorksheetField("Description")]
		public string Description
		{
			get;
			private set;
		}

		[JsonProperty()]
		[WorksheetField("In Development")]
		public bool InDevelopment
		{
			get;
			private set;
		}

		/// <summary>
		/// DataID to fetch the IProgression<string> that contains the preview prefab for the building for each level.
		/// </summary>
		[JsonProperty()]
		[WorksheetField()]
		private DataID PreviewPrefabByLevel
		{
			get;
			set;
		}
		
		[JsonProperty()]
		[WorksheetField("Platform Type")]
		public DataID PlatformType
		{
			get;
			private set;
		}
		
		// DataID of a long progression indexed by zero-based level. It is read through
		// GetTimeToUpgradeForLevel, and Verify requires it to be non-decreasing.
		[JsonProperty()]
		[WorksheetField("Time to upgrade")]
		private DataID TimeToUpgrade
		{
			get;
			set;
		}

		/// <summary>
		/// SOURCED FROM PROGRESSION
		/// Creates a list of ItemProgressions. The item is the item you'll get back for the upgrade costs.
		/// The progression is the key to the real progression (probably Settings.xlsx).
		/// </summary>
		[JsonProperty()]
		private List<ItemProgression> UpgradeCosts
		{
			get;
			set;
		}
		
		// Filled from the Use columns in ReadFromExcelWorksheet; GetIsActionValidForBuilding only
		// checks membership in this list.
		[JsonProperty()]
		private List<BuildingActionType> BuildingActions
		{
			get;
			set;
		}

		/// <summary>
		/// SOURCED FROM PROGRESSION
		/// DataID to fetch the IProgression<string> that contains the prefab for the building for each level.
		/// </summary>
		[JsonProperty()]
		[WorksheetField("Prefab by Level")]
		private DataID PrefabByLevel
		{
			get;
			set;
		}

		// Stays null unless the currency-type or production-progression column holds a valid
		// DataID. Null means no production, which CurrencyTypeProduced and Verify both depend on.
		[JsonProperty]
		public ItemProgression CurrencyProductionByLevel
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField("Currency Generation Multiplier")]
		public DataID CurrencyGenerationMultiplier
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField("Production Capacity Progression")]
		public DataID ProductionCapacityProgression
		{
			get;
			set;
		}

		/// <summary>
		/// Defines the CombatClass of troops that this building trains.  
		/// </summary>
		/// <value>The type of the troop trained.</value>
		[JsonProperty()]
		[WorksheetField("Troop Type Trained")]
		public string TroopTypeTrained
		{
			get;
			set;
		}

		/// <summary>
		/// DID designating which calculation to use when determining how many troops can be trained in this building
		/// </summary>
		/// <value>The troop training capacity calculation.</value>
		[JsonProperty()]
		[WorksheetField("Troop Training Capacity Calculation")]
		public DataID TroopTrainingCapacityCalculation
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField("Initial Required Castle Level")]
		public int InitialRequiredCastleLevel
		{
			get;
			set;
		}

		/// <summary>
		/// Determines if this building will ever show the "NoInfo" property
		/// </summary>
		/// <value><c>true</c> if this instance has info; otherwise, <c>false</c>.</value>
		[JsonProperty()]
		[WorksheetField("Has Info")]
		public bool HasInfo
		{
			get;
			set;
		}

		/// <summary>
		/// Determines if this building will ever show a property denoting possible upgrades.
		/// </summary>
		/// <value><c>true</c> if this instance is upgradeable; otherwise, <c>false</c>.</value>
		[JsonProperty()]
		[WorksheetField("Is Upgradeable")]
		public bool IsUpgradeable
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField()]
		public DataID Experience
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField("Power Progression")]
		public DataID Power
		{
			get;
			set;
		}

		// Built in ReadFromExcelWorksheet with one entry per level. The first inner list holds
		// castle requirements (wall requirements for the castle itself). The optional second list
		// holds requirements taken from the Required Building Progression column.
		[JsonProperty()]
		public List<List<BuildingRequirement>> BuildingRequirements
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField("Buildings Per Castle Level")]
		public DataID BuildingsPerCastleLevel
		{
			get;
			set;
		}

		[JsonProperty()]
		[WorksheetField("Destroy Time")]
		public DataID TimeToDestroy
		{
			get;
			set;
		}
		
		[JsonProperty()]
		[WorksheetField("{{Display Property .*}}")]
		public List<DataID> DisplayProperties
		{
			get; set;
		}

		[JsonProperty()]
		[WorksheetField("Upgrade Vfx")]
		public string UpgradeVfx
		{
			get; set;
		}

		[JsonProperty]
		[WorksheetField("Unlocked Strings Progression")]
		public DataID UnlockedStringsProgression
		{
			get; set;
		}

		// Resolves CurrencyTypeProduced to its item in the ItemTable and returns that item's
		// sprite name.
		public string GetCurrencySprite()
		{
			var itemTable = StaticDataProvider.Get<ItemTable>();
			var currency = itemTable.Get((long)this.CurrencyTypeProduced);	
			return currency.Sprite;
		}

		/// <summary>
		/// Helper function for checking TSV data.
		/// </summary>
		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
			CalculationTable calcTable = StaticDataProvider.Get<CalculationTable>();
			if (String.IsNullOrEmpty(PlatformType.Name))
			{
				ec.Add("PlatformType must exist and not be empty!");
			}

			// Only the two reserved building bags are accepted as platform types.
			if (PlatformType != ReservedDataID.BuildingBagFixed && PlatformType != ReservedDataID.BuildingBagExternal)
			{
				ec.Add(String.Format("Invalid platform type for this building. Found [{0}], expected {1} or {2}", PlatformType.Name, ReservedDataID.BuildingBagFixed.Name, ReservedDataID.BuildingBagExternal.Name));
			}

			ProgressionVerifier.VerifyNonDecreasingProgression<long>(TimeToUpgrade, ec.Call(String.Format("VerifyNonDecreasing TimeToUpgrade {0}", TimeToUpgrade.Name)));

			// External buildings must have a non-decreasing BuildingsPerCastleLevel progression.
			// Any other platform type must leave that field as DataID.Invalid.
			if (PlatformType == ReservedDataID.BuildingBagExternal)
			{
				ProgressionVerifier.VerifyNonDecreasingProgression<long>(BuildingsPerCastleLevel, ec.Call(String.Format("VerifyNonDecreasing BuildingsPerCastleLevel {0}", BuildingsPerCastleLevel.Name)));
			}
			else if (DataID.Invalid != this.BuildingsPerCastleLevel)
			{
				ec.Add(String.Format("Buildings per Castle Level only allowed for external buildings, found [{0}]", this.BuildingsPerCastleLevel.Name));
			}

			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();

			//we can't do the equivalent check for PreviewPrefabByLevel, since that might not be a progression (the castle doesn't have one :()
			IProgression<string> prefab = progressionTable.Get<string>(PrefabByLevel);
			// A missing prefab progression is reported here. For the same DataID,
			// GetPrefabForLevel would throw at run time.
			if (prefab == null)
			{
				ec.Add(String.Format("unable to find progression {0} for building {1}", PrefabByLevel.Name, this.DID.Name));
			}

			ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

			// Verify UpgradeCosts
			foreach (ItemProgression currency in UpgradeCosts)
			{
				if (itemTable.Get((long)currency.Item) == null)
				{
					ec.Add(String.Format("Upgrade cost is not an item! Upgrade cost DataID: {0}.", currency.Item));
				}

				ProgressionVerifier.VerifyNonDecreasingProgression<long>(currency.Progression, ec.Call(String.Format("{0} Cost Progression {1}", currency.Item.Name, currency.Progression.Name)));
			}

			// There are three cases. With no production pair, a multiplier alone is an error. A
			// pair with either side invalid is reported. A complete pair has its item, rates,
			// capacity and multiplier calculation checked.
			if (this.CurrencyProductionByLevel == null)
			{
				// if there isn't a currency production by level, make sure that don't have a calc for that rate
				if (this.CurrencyGenerationMultiplier.IsValid())
				{
					ec.Add("Currency Generation Multiplier is set with no Currency Type Produced");
				}
			}
			else if (!CurrencyProductionByLevel.Item.IsValid() || !this.CurrencyProductionByLevel.Progression.IsValid())
			{
				ec.Add(String.Format("Invalid CurrencyProductionByItemLevel set: Item[{0}] Progression[{1}]", this.CurrencyProductionByLevel.Item.Name, this.CurrencyProductionByLevel.Progression.Name));
			}
			else
			{
				Item productionItem = itemTable.Get((long)CurrencyProductionByLevel.Item);

				if (productionItem == null)
				{
					ec.Add(String.Format("Currency production progression provided but Production Item not valid"));
				}
				else if (productionItem.DefaultBag != ReservedDataID.WalletBag)
				{
					ec.Add(String.Format("Currency production item [{0}] does not go into the wallet, is this really a currency that we want to harvest?", productionItem.DID.Name));
				}

				// Both the production rate and the capacity must be non-zero at every level and
				// must never decrease.
				ProgressionVerifier.VerifyNonZeroAndNonDecreasingProgression(CurrencyProductionByLevel.Progression, ec.Call(String.Format("{0} Production Progression {1}", CurrencyProductionByLevel.Item.Name, CurrencyProductionByLevel.Progression.Name)));
				ProgressionVerifier.VerifyNonZeroAndNonDecreasingProgression(ProductionCapacityProgression, ec.Call(String.Format("{0} Production Capacity Progression {1}", CurrencyProductionByLevel.Item.Name, ProductionCapacityProgression.Name)));

				if (!calcTable.ContainsCalculation(CurrencyGenerationMultiplier))
				{
					ec.Add(String.Format("Currency Generation Multiplier is not a calculation, found {0}", CurrencyGenerationMultiplier));

				}
			}

			// A training capacity calculation needs both a real calculation in the
			// CalculationTable and a troop type.
			if (this.TroopTrainingCapacityCalculation.IsValid())
			{
				if (!calcTable.ContainsCalculation(TroopTrainingCapacityCalculation))
				{
					ec.Add(String.Format("Troop training capacity calculation is not a calculation, found {0}", this.TroopTrainingCapacityCalculation));

				}
				if (String.IsNullOrEmpty(this.TroopTypeTrained))
				{
					ec.Add(String.Format("Cannot have a troop training capacity calculation and not have a TroopTypeTrained value."));
				}
			}

			if (!String.IsNullOrEmpty(this.TroopTypeTrained))
			{
				try
				{
					// Enum.Parse is case-sensitive here and throws on names that are not
					// CombatClass members. The catch turns that into an error entry, and the
					// parsed value itself is discarded.
					CombatClass combatClassType = (CombatClass)Enum.Parse(typeof(CombatClass), TroopTypeTrained);
				}
				catch
				{
					ec.Add(String.Format("Invalid combat class {0}", this.TroopTypeTrained));
				}
			}

			// Every building must name an upgrade effect.
			if (String.IsNullOrEmpty(UpgradeVfx))
			{
				ec.Add(String.Format("Upgrade Vfx for building {0} must exist and not be empty!", this.DID.Name));
			}
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			// The base read runs first, because later steps read InitialRequiredCastleLevel and
			// DID.
			base.ReadFromExcelWorksheet(reader, ec);

			//upgrade costs
			UpgradeCosts = new List<ItemProgression>();
			AddCostToUpgrade(reader, WOOD_COST, ReservedDataID.CurrencyWood.Name);
			AddCostToUpgrade(reader, FOOD_COST, ReservedDataID.CurrencyFood.Name);
			AddCostToUpgrade(reader, STONE_COST, ReservedDataID.CurrencyStone.Name); 
			AddCostToUpgrade(reader, IRON_COST, ReservedDataID.CurrencyIron.Name); 

			// The nth Special Cost DID column pairs with the nth Special Cost Progression column.
			// The loop length comes from the DID list.
			List<string> progressions = reader.GetCollection(SPECIALCOSTPROGRESSION, true);
			List<string> itemProgressions = reader.GetCollection(SPECIALCOSTDID, true);
			for(int i = 0; i < itemProgressions.Count; ++i)
			{
				ItemProgression itemProgression = new ItemProgression
				{
					Item = DataID.GetOrCreate(itemProgressions[i]),
					Progression = DataID.GetOrCreate(progressions[i])
				};
				UpgradeCosts.Add(itemProgression);
			}

			// actions
			List<string> actions = reader.GetCollection(ACTIONS, true);
			// Action names are parsed case-sensitively, and an unknown name throws out of this
			// read because nothing catches it.
			BuildingActions = new List<BuildingActionType>(actions.Count);
			for (int colIndex = 0; colIndex < actions.Count; ++colIndex)
			{
				BuildingActions.Add((BuildingActionType)Enum.Parse(typeof(BuildingActionType), actions[colIndex]));
			}

			ReadCurrencyProductionProgression(reader);

			// The MaxBuildingLevel game constant sets how many castle requirements are generated.
			long maxLevel = (long)StaticDataProvider.Get<GameConstantTable>().Get((long)DataID.GetOrCreate("MaxBuildingLevel")).Value;

			BuildingRequirements = new List<List<BuildingRequirement>>();

			var castleRequirements = new List<BuildingRequirement>();
			DataID castleID = ReservedDataID.Castle;
			int castleOffset = 1;

			// To avoid circular reference, if Castle, always require wall
			if (ReservedDataID.Castle.Equals(this.DID))
			{
				castleID = ReservedDataID.Wall;
				castleOffset = 0;
			}
			
			castleRequirements.Add(new BuildingRequirement(castleID, Math.Max(1, this.InitialRequiredCastleLevel)));

			// Entry 0 holds max(1, Initial Required Castle Level). Entry k holds max(1, k +
			// castleOffset). With MaxBuildingLevel 25, a normal building gets 26 entries, and
			// entry k needs castle level k + 1. The castle itself gets 25 entries, and entry k
			// needs wall level k.
			for (int level = 1; level < maxLevel + castleOffset; ++level)
			{
				castleRequirements.Add(new BuildingRequirement(castleID, Math.Max(1, level + castleOffset)));
			}

			BuildingRequirements.Add(castleRequirements);

			// The optional second list comes from a string progression that names the required
			// building for each level.
			string secondaryBuildRequires = reader.GetString(COL_REQUIRED_BUILDING_PROGRESSION, "");

			if (!String.IsNullOrEmpty(secondaryBuildRequires))
			{
				DataID progressionDID = DataID.GetOrCreate(secondaryBuildRequires);
				var progression = StaticDataProvider.Get<ProgressionTable>().Get(progressionDID);
                // maxLevel is reused here. From this point it holds the highest index that this
                // progression reports, not MaxBuildingLevel.
                progression.InqMax(out maxLevel);

				List<BuildingRequirement> buildersLairReqs = new List<BuildingRequirement>();
				DataID requiredBuildingDID = DataID.Invalid;
				for (int i = 0; i <= maxLevel; i++)
				{
					// i is zero-based, so i + 1 is passed as a one-based level, and the getter
					// subtracts one to read index i. Empty entries become DataID.Invalid, which
					// BuildingTable.Verify skips.
					string requiredBuilding = this.GetProgressionValueForBuildingLevel<string>(progressionDID, i + 1);
                    if (String.IsNullOrEmpty(requiredBuilding))
                    {
                        requiredBuildingDID = DataID.Invalid;
                    }
                    else
                    {
                        requiredBuildingDID = DataID.GetOrCreate(requiredBuilding);
                    }
					// For a normal building, entry i needs level i + 1 of the named building
					// (entry 0 needs 1, entry 3 needs 4). For the castle, offset 0 means entries 0
					// and 1 both need level 1.
					buildersLairReqs.Add(new BuildingRequirement(requiredBuildingDID, Math.Max(1, i + castleOffset)));
				}

				BuildingRequirements.Add(buildersLairReqs);
			}
		}

		private void ReadCurrencyProductionProgression(WorksheetReader reader)
		{
			ItemProgression prodRate = new ItemProgression();
			prodRate.Item = reader.GetDataID(COL_CURRENCY_PROD_TYPE);
			prodRate.Progression = reader.GetDataID(COL_PRODUCTION_PROGRESSION);

			// A pair with only one valid side is still stored, so Verify's invalid-pair check can
			// report it. Only when both sides are invalid does CurrencyProductionByLevel stay
			// null.
			if (prodRate.Item.IsValid() || prodRate.Progression.IsValid())
			{
				this.CurrencyProductionByLevel = prodRate;
			}
		}

		private void AddCostToUpgrade(WorksheetReader reader, string i_colName, string i_currName)
		{
			string cost = reader.GetString(i_colName, "");
			// A blank cell adds no cost. Otherwise the cell text is taken as the name of the
			// progression DataID.
			if ("" == cost)
			{
				return;
			}
			ItemProgression itemProgression = new ItemProgression
			{
				Item = DataID.GetOrCreate(i_currName),
				Progression = DataID.GetOrCreate(cost)
			};
			UpgradeCosts.Add(itemProgression);
		}

		public bool DoesProduceCurrency
		{
			get { return CurrencyTypeProduced.IsValid(); }
		}

		public DataID CurrencyTypeProduced
		{
			// Without a production pair this is DataID.Invalid, so DoesProduceCurrency is false.
			get { return CurrencyProductionByLevel == null ? DataID.Invalid : CurrencyProductionByLevel.Item;  }
		}

		public T GetProgressionValueForBuildingLevel<T>(DataID progressionID, long level)
		{
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			// Building levels are one-based while progressions are zero-based: level 1 reads index
			// 0, and level 10 reads index 9.
			long zeroBasedLevel = level - 1;

			IProgression<T> progression = progressionTable.Get<T>(progressionID);
			if (progression == null)
			{
				// Throws, naming the progression and the building, when the DataID has no matching
				// progression of type T.
				throw new Exception(String.Format("unable to find progression {0} for building {1}", progressionID, this.DID.Name));
			}

			return progression.GetValue(zeroBasedLevel);
		}

		public long GetCurrencyProductionRateForLevel(long level)
		{
			// CurrencyProductionByLevel must be set before this is called; DoesProduceCurrency
			// tells whether it is.
			return GetProgressionValueForBuildingLevel<long>(CurrencyProductionByLevel.Progression, level);
		}		

		public long GetProductionCapacityForLevel(long level)
		{
			return GetProgressionValueForBuildingLevel<long>(ProductionCapacityProgression, level);
		}

		public List<ItemQuantity> GetUpgradeCostsForLevel(long i_level)
		{
			List<ItemQuantity> itemQuantities = new List<ItemQuantity>();
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			long zeroBasedLevel = i_level - 1;
			for (int i = 0; i < UpgradeCosts.Count; ++i)
			{
				ItemProgression currency = UpgradeCosts[i];
				IProgression<long> itemProgression = progressionTable.Get<long>(currency.Progression);
				long cost = itemProgression.GetValue(zeroBasedLevel);
				// Zero-cost entries are skipped, so a level can return an empty list. For example,
				// wood 100 and food 0 at level 3 gives only wood 100.
				if (cost == 0)
				{
					continue;
				}
				ItemQuantity itemQuantity = new ItemQuantity(currency.Item, cost);
				itemQuantities.Add(itemQuantity);
			}
			return itemQuantities;
		}

		public Int32 GetTimeToUpgradeForLevel(int level)
		{
			// The progression is read as long and narrowed to Int32.
			return (Int32)GetProgressionValueForBuildingLevel<long>(TimeToUpgrade, level);
		}

		public string GetPreviewPrefabForLevel(long level)
		{
			return GetProgressionValueForBuildingLevel<string>(PreviewPrefabByLevel, level);
		}

		public string GetPrefabForLevel(long level)
		{
			return GetProgressionValueForBuildingLevel<string>(PrefabByLevel, level);
		}

		public bool GetIsActionValidForBuilding(BuildingActionType action)
		{
			// Membership test on the list parsed from the Use columns.
			return BuildingActions.Contains(action);
		}

		public override string ToString()
		{
			return Name;
		}
		
		/// <summary>
		/// Gets the extra assets for bundling through the IAssetBundleManifestExtraEntryGenerator object
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetExtraAssetsForBundling()
		{
			// Get the prefab assets.
			HashSet<String> seenAssets = new HashSet<string>();
			// seenAssets is shared across both progressions. A prefab found in both is emitted
			// once, with the bundle chosen where it was first seen. A missing progression makes
			// GetAssetsFromProgression throw.
			HashSet<KeyValuePair<string, string>> results = new HashSet<KeyValuePair<string,string>>();
			this.GetAssetsFromProgression(this.PrefabByLevel, results, seenAssets);
			this.GetAssetsFromProgression(this.PreviewPrefabByLevel, results, seenAssets);

			return results;
		}
		
		/// <summary>
		/// Adds all assets in the progression to the results
		/// </summary>
		private void GetAssetsFromProgression(DataID progressionID, ICollection<KeyValuePair<string, string>> results, HashSet<String> seenAssets)
		{
			IProgression<string> prog = StaticDataProvider.Get<ProgressionTable>().Get<string>(progressionID);
			if (prog == null)
			{
				throw new Exception(String.Format("unable to find progression {0} for building {1}", progressionID.Name, this.DID.Name));
			}

			long maxLevel;
			prog.InqMax(out maxLevel);
			// Indices run from 0 through the reported maximum inclusive, and they are passed to
			// DetermineAssetBundleName as is.
			for (int level = 0; level <= maxLevel; ++level)
			{
				string prefabName = prog.GetValue(level);
				string bundleName = this.DetermineAssetBundleName(prefabName, level);
				if (!seenAssets.Contains(prefabName))
				{
					results.Add(new KeyValuePair<string, string>(prefabName, bundleName));
					seenAssets.Add(prefabName);
				}
			}
		}
		
		public string DetermineAssetBundleName(string prefabName, int level)
		{
			string bundleName = "GeneratedCityBuildings";
			
			// Only indices 0 to 4 of prefabs whose names start with one of the listed prefixes,
			// matched ignoring case, go to GeneratedFTUCityBuildings. For example, farm_a at index
			// 2 goes there, while the same prefab at index 5 stays in GeneratedCityBuildings.
			if (level < 5)
			{
				if (prefabName.StartsWith("barracks_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("castle_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("farm_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("healer_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("maester_tower_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("range_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("sawmill_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("stable_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("storehouse_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("tavern_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("trainingyard_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("trapmaker_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("wall_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("warcamp_", StringComparison.CurrentCultureIgnoreCase)
					|| prefabName.StartsWith("watchtower_", StringComparison.CurrentCultureIgnoreCase))
				{
					bundleName = "GeneratedFTUCityBuildings";
				}
			}

			return bundleName;
		}

		/// <summary>
		/// Returns building slots for a given castle level.  Technically building count, but due to this building not taking up a slot, this is what we call it
		/// </summary>
		/// <returns>The slots for castle level.</returns>
		public long GetBuildingsForCastleLevel(int castleLevel)
		{
			if (DataID.Invalid == this.BuildingsPerCastleLevel)
			{
				// no building slot progressions, but that's OK because it's not supposed to take up a slot
				return 0;
			}

			var buildingSlotsByLevel = StaticDataProvider.Get<ProgressionTable>().Get<long>(this.BuildingsPerCastleLevel);

			// castleLevel is used directly as the index, with no one-based conversion, unlike the
			// building-level getters.
			return buildingSlotsByLevel.GetValue(castleLevel);
		}
	}
}
