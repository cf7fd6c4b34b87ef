/*
 * Holds named DataID constants whose IDs are computed from their name strings alone, plus a list
 * grouping the speedup types. Each field calls the DataID(string) constructor, which lower-cases
 * the name, hashes its UTF-8 bytes with the CRC-64-AVRO fingerprint and reads the result as a
 * little-endian long. It then registers the value with DataIDService.Current when one exists. All
 * initializers run in declaration order the first time the class is touched, so whether these
 * names land in the service's lookup table depends on the service existing before that moment.
 */
using System;
using System.Collections.Generic;

namespace GameShared
{
	/// <summary>
	/// Simple static class which contains a list of DataID objects that we reserve for certain purposes.
	/// </summary>
	public static class ReservedDataID
	{
		/// <summary>
		/// Equality, hashing and the implicit long conversion use only the ID, so PaperDoll equals
		/// any DataID built from "paperdoll" in any casing, or from the same long with no name; the
		/// Name kept here affects only ToString and JSON output.
		/// </summary>
		public static readonly DataID PaperDoll = new DataID("paperdoll");
		public static readonly DataID BoostBag = new DataID("boosts");
		/// <summary>
		/// Mixed-case names keep their casing in Name, but the ID comes from "buildingexternal". A
		/// later registration of "BuildingExternal" matches under OrdinalIgnoreCase, so the service
		/// keeps whichever name it stored first and does not throw.
		/// </summary>
		public static readonly DataID BuildingBagExternal = new DataID("buildingExternal");
		public static readonly DataID WalletBag = new DataID("wallet");
		public static readonly DataID BuildingBagFixed = new DataID("buildingFixed");
		public static readonly DataID ResearchBag = new DataID("research");
		public static readonly DataID ResearcherBag = new DataID("researcher");
		public static readonly DataID BuilderBag = new DataID("builder");
		public static readonly DataID ArmyBag = new DataID("army");
		public static readonly DataID WoundedBag = new DataID("wounded");
		public static readonly DataID TrapBag = new DataID("trap");
		public static readonly DataID ItemBag = new DataID("item");
		public static readonly DataID MaterialBag = new DataID("material");
		public static readonly DataID EquipmentBag = new DataID("equipment");
		public static readonly DataID CraftingBag = new DataID("crafting");
		public static readonly DataID NodeTypeDisabled = new DataID("nodeType_disabled");
		public static readonly DataID NodeTypeUnknown = new DataID("nodeType_unknown");
		public static readonly DataID PlayerCastle = new DataID("player_castle");
		public static readonly DataID PlayerCamp = new DataID("player_camp");
		/// <summary>
		/// "XP" and a lower-case "xp" hash identically, so both would give this same ID;
		/// CurrencyLordEXP's "xp_Lord" is a different string and gets its own ID.
		/// </summary>
		public static readonly DataID XPBag = new DataID("XP");
		public static readonly DataID CurrencyWood = new DataID("curr_wood");
		public static readonly DataID CurrencyFood = new DataID("curr_food");
		public static readonly DataID CurrencyIron = new DataID("curr_iron");
		public static readonly DataID CurrencyStone = new DataID("curr_stone");
		public static readonly DataID CurrencyGold = new DataID("curr_gold");
		public static readonly DataID CurrencySteel = new DataID("curr_steel");
		public static readonly DataID CurrencyLordEXP = new DataID("xp_Lord");
		public static readonly DataID CurrencyShrine = new DataID("curr_shrine");

		/// <summary>
		/// If DataIDService.Current is null when this class initializes, none of these values is
		/// registered. A later GetOrCreate("bldg_Castle") then misses in the service and builds a
		/// fresh DataID with the same ID, which still compares equal to Castle.
		/// </summary>
		public static readonly DataID Castle = new DataID("bldg_Castle");
		public static readonly DataID Wall = new DataID("bldg_Wall");
		public static readonly DataID Turret = new DataID("bldg_Turret");
		public static readonly DataID WatchTower = new DataID("bldg_WatchTower");
		public static readonly DataID Sawmill = new DataID("bldg_Sawmill");
		public static readonly DataID Farm = new DataID("bldg_Farm");
		public static readonly DataID Mine = new DataID("bldg_Mine");
		public static readonly DataID StoneQuarry = new DataID("bldg_StoneQuarry");
		public static readonly DataID Barracks = new DataID("bldg_Barracks");
		/// <summary>
		/// The ID is derived from the quoted string, not from the field name, so Tavern carries the
		/// ID of "bldg_Brothel"; ArcheryRange and ForgeBuilding follow the same rule with
		/// "bldg_Range" and "bldg_Smithy".
		/// </summary>
		public static readonly DataID Tavern = new DataID("bldg_Brothel");
		public static readonly DataID MedicTent = new DataID("bldg_MedicTent");
		public static readonly DataID Shrine = new DataID("bldg_Shrine");
		public static readonly DataID MaestersTower = new DataID("bldg_MaestersTower");
		public static readonly DataID ArcheryRange = new DataID("bldg_Range");
		public static readonly DataID Stable = new DataID("bldg_Stable");
		public static readonly DataID Workshop = new DataID("bldg_Workshop");
		public static readonly DataID TrapMaker = new DataID("bldg_TrapMaker");

		/// <summary>
		/// These seven speedup fields must stay declared above ValidSpeedups. Static initializers
		/// run top to bottom, and a list built first would hold default DataIDs whose ID is 0, the
		/// same as DataID.Invalid, so IsValid would return false for them.
		/// </summary>
		public static readonly DataID SpeedupType_Building = new DataID("SpeedupType_Building");
		public static readonly DataID SpeedupType_Generic = new DataID("SpeedupType_Generic");
		public static readonly DataID SpeedupType_Crafting = new DataID("SpeedupType_Crafting");
		public static readonly DataID SpeedupType_Research = new DataID("SpeedupType_Research");
		public static readonly DataID SpeedupType_Trap = new DataID("SpeedupType_Trap");
		public static readonly DataID SpeedupType_Troop = new DataID("SpeedupType_Troop");
		public static readonly DataID SpeedupType_Healing = new DataID("SpeedupType_Healing");

		/// <summary>
		/// When the service is present, each registration takes its lock and throws if the ID is
		/// already stored under a different non-null name, ignoring case. Thrown from a static
		/// initializer, that surfaces as a TypeInitializationException and leaves the whole class
		/// unusable for the rest of the process.
		/// </summary>
		public static readonly DataID ShrineOddMultiplier = new DataID("OddsMultiplier_ShrineJackpot");
		public static readonly DataID ForgeBuilding = new DataID("bldg_Smithy");
		public static readonly DataID OrderedCalculations = new DataID("OrderedCalculations");

        /// <summary>
        /// An entry stored earlier under this ID with no name, for example one read from a
        /// condensed JSON string, is replaced in the service by this named value, because
        /// RegisterDataID only skips when the stored entry already has a name.
        /// </summary>
        public static readonly DataID UnknownItem = new DataID("item_unknown");

		/// <summary>
		/// Fallback names hash independently of one another; the service learns of them only
		/// through this class's initialization or other constructor calls, and GetDataIDByID
		/// returns DataID.Invalid for any ID it has not stored.
		/// </summary>
		public static readonly DataID FallbackQuest = new DataID("quest_fallback_1");
		public static readonly DataID FallbackMonster = new DataID("monster_camp_Fallback");
		public static readonly DataID FallbackMapMarker = new DataID("MapMarker_Soldier");
		public static readonly DataID FallbackSoPTitle = new DataID("title_seat_Fallback");

		//
		// (!!!) STARTER PACK IDS FEATURE - must be kept in sync with FeatureStarterPackClient.cs (!!!)
		//
		// Item(s) for starter pack
		public static readonly DataID Stamina50Item = new DataID("item_Stamina_50");
		// Catalog entries for starter pack item(s)
		public static readonly DataID Stamina50CatalogEntry = new DataID("catalog_item_Stamina_50");
        // Item(s) for persistent Researcher II item
        public static readonly DataID Researcher2Item = new DataID("item_researcher_2_2d");
        // Catalog entries for Researcher II item
        public static readonly DataID Researcher2CatalogEntry = new DataID("catalog_item_researcher_2_2d");
        // Item(s) for persistent Researcher III item
        public static readonly DataID Researcher3Item = new DataID("item_researcher_3_2d");
        // Catalog entries for Researcher III item
        public static readonly DataID Researcher3CatalogEntry = new DataID("catalog_item_researcher_3_2d");

		// Driven for resources provided by the Builder item
		public static readonly DataID BuilderPermanent = new DataID("builder_Permanent");
		/// <summary>
		/// Underscores carry no meaning for the ID, which hashes the whole lower-cased string;
		/// SegmentedDataIDName is what splits names on them.
		/// </summary>
		public static readonly DataID BuilderTemporary = new DataID("builder_Temporary");

		// Item for Persistent Builder II
		public static readonly DataID Builder2Item = new DataID("item_builder_2_2d");
		// Catalog entry for Builder II
		public static readonly DataID Builder2CatalogEntry = new DataID("catalog_item_builder_2_2d");

		// Catalog entry for Builder III
		public static readonly DataID Builder3Item = new DataID("item_builder_3_2d");
		/// <summary>
		/// The field name has no number, but the value is computed from
		/// "catalog_item_builder_3_2d", so code looking for that catalog ID must use this field.
		/// </summary>
		public static readonly DataID BuilderCatalogEntry = new DataID("catalog_item_builder_3_2d");


		//
		// US325: Teleport Feature
		//
		
		// April 9, 2014 : Random teleport is no longer supported.
		public static readonly DataID RandomTeleportItem = new DataID("item_Random_Teleport");
		/// <summary>
		/// DataID converts implicitly to long and == is overloaded for a long on the right, so
		/// AdvancedTeleportItem == someLong compares IDs directly; a long on the left goes through
		/// the implicit conversion instead.
		/// </summary>
		public static readonly DataID AdvancedTeleportItem = new DataID("item_Advanced_Teleport");
		public static readonly DataID RandomTeleportCatalogEntry = new DataID("catalog_item_Random_Teleport");
		public static readonly DataID AdvancedTeleportCatalogEntry = new DataID("catalog_item_Advanced_Teleport");
				
		// US572: Return March Feature
		public static readonly DataID RecallItem = new DataID("item_March_Recall");
		
		// July 25, 2014: RallyRecall no longer needed because the backend works differently than the Client thinks.
		public static readonly DataID RallyRecallItem = new DataID("item_Rally_Recall");

		//
		// Change Name
		//
		public static readonly DataID BannerChange = new DataID("item_BannerChange_1");
		/// <summary>
		/// ToString on these values yields text like ID [n] Name [item_NameChange_1], which
		/// DataID's explicit string conversion parses back into an equal value that keeps the name.
		/// </summary>
		public static readonly DataID NameChange = new DataID("item_NameChange_1");

		public static readonly DataID AllegianceTagChange = new DataID("item_AllegianceTagChange_1");
		public static readonly DataID AvatarChange = new DataID("item_AvatarChange_1");

		public static readonly DataID MapMarkerScout = new DataID("MapMarker_Scout");
		/// <summary>
		/// With the default Full format this value serializes as {"ID":"&lt;id as
		/// string&gt;","Name":"boost_peaceshield"}. The Condensed format writes only the ID string,
		/// and ReadJson recovers the name only if the service already holds that ID.
		/// </summary>
		public static readonly DataID BoostPeaceShield = new DataID("boost_peaceshield");

		//
		// Game Constants
		//

		public static readonly DataID GameConstantQualityCount = new DataID("QualityCount");
		/// <summary>
		/// Game-constant fields are ordinary DataIDs; a Dictionary keyed by DataID finds them by ID
		/// alone, because GetHashCode and Equals both ignore Name.
		/// </summary>
		public static readonly DataID GameConstantCancelHealingRefund = new DataID("CancelHealingRefundMult");
		public static readonly DataID GameConstantCancelBuildingRefund = new DataID("CancelBuildingConstructionRefundMult");
		public static readonly DataID GameConstantHarvestCapacityHours = new DataID("HarvestStorageCapacityHoursOfGeneration");
		public static readonly DataID GameConstantTranslationDefaultOn = new DataID("ChatTranslationDefaultOn");

		// These first five hardcoded DataIDs should not be used for quest data related operations. Use ActiveQuestData.Instance.GetCategoryActive instead.
		public static readonly DataID QuestCategoryMeta = new DataID("questCategory_Meta");
		/// <summary>
		/// Quest category names use the same lower-case hashing, so "questCategory_Tutorial" and
		/// "questcategory_tutorial" share one ID.
		/// </summary>
		public static readonly DataID QuestCategoryTutorial = new DataID("questCategory_Tutorial");
		public static readonly DataID QuestCategoryBuildings = new DataID("questCategory_Buildings");
		public static readonly DataID QuestCategoryTroopTraining = new DataID("questCategory_TroopTraining");
		public static readonly DataID QuestCategoryResearch = new DataID("questCategory_Research");
		public static readonly DataID QuestCategoryKillHigherLevelMonster = new DataID("questCategory_KillHigherLevelMonster");
		public static readonly DataID QuestCategoryCraftingLevel = new DataID("questCategory_CraftingLevel");
		public static readonly DataID QuestCategoryKillMonster = new DataID("questCategory_KillMonster");
		public static readonly DataID QuestCategoryRuralPlot = new DataID("questCategory_RuralPlot");
		public static readonly DataID QuestCategoryNextLordLevel = new DataID("questCategory_NextLordLevel");
		public static readonly DataID QuestCategoryKeepBonus = new DataID("questCategory_KeepBonus");
		public static readonly DataID QuestCategoryLordLevel = new DataID("questCategory_LordLevel");

        public static readonly DataID PeaceShieldItem_8 = new DataID("item_peaceshield_8");

		//*************************************************
		//** Do not use these IDs at runtime (!!IMPORTANT!! )
		//** as they are unknown if the fake or latent data
		//** only in the above 3 games
		//*************************************************
		public static readonly DataID ResearchItemMarchSize1 = new DataID("research_marchsize_1");
		/// <summary>
		/// These fields are still constructed and registered when the class initializes, because
		/// every static initializer runs whether or not the field is later read.
		/// </summary>
		public static readonly DataID ResearchItemMarchSize2 = new DataID("research_marchsize_2");
		public static readonly DataID ResearchItemMarchSize3 = new DataID("research_marchsize_3");

		// The 15-minute timeout for CGCenter timeout
		public static readonly DataID GameCenterLoginTimeout = new DataID("GameCenterLoginTimeout");
		// US1440: GooglePlay login timeout and related timeout defintions
		// The 15-minute timeout for Google Play timeout
		public static readonly DataID GooglePlayLoginTimeout = new DataID("GooglePlayLoginTimeout");


		/// <summary>
		/// Timeout names are hashed the same way as item names; DataID stores no category, so an ID
		/// alone does not tell which kind of name produced it.
		/// </summary>
		public static readonly DataID SoPTimeoutRefresh = new DataID("Timeout_SoPRefresh");
		public static readonly DataID AllegianceTimeoutRefresh = new DataID("Timeout_AllegianceRefresh");


		/// <summary>
		/// List order is Building, Generic, Crafting, Healing, Research, Trap, Troop, not
		/// declaration order. readonly fixes only the reference, so callers can still add or remove
		/// entries. Contains uses IEquatable&lt;DataID&gt;.Equals, which compares IDs only, so any
		/// DataID with the right ID, named or not, matches.
		/// </summary>
		public static readonly List<DataID> ValidSpeedups = new List<DataID>()
			{
				SpeedupType_Building, SpeedupType_Generic, SpeedupType_Crafting, SpeedupType_Healing, SpeedupType_Research, SpeedupType_Trap, SpeedupType_Troop
			};

        //
        // Driven Properties - Race Configuration
        //

        public static readonly DataID Driven_HealCost = new DataID("driven_HealCost");
        /// <summary>
        /// Driven and property fields from here to the end follow the same pattern: one hashed
        /// constant per name, registered in declaration order during class initialization.
        /// </summary>
        public static readonly DataID Driven_HealTime = new DataID("driven_HealTime");
        public static readonly DataID Driven_MarchingSpeed = new DataID("driven_MarchingSpeed");
        public static readonly DataID Driven_MaxMarchSize = new DataID("driven_MaxMarchSize");
        /// <summary>
        /// The whole string is lower-cased before hashing, so only the characters, not their case,
        /// decide the ID; "_city" in lower case is no different from capitalized parts elsewhere.
        /// </summary>
        public static readonly DataID Property_MaxMarchSize_City = new DataID("property_MaxMarchSize_city");
        public static readonly DataID Driven_WoundedCapacity = new DataID("driven_WoundedCapacity");
        public static readonly DataID Property_WoundedCapacity_City = new DataID("property_WoundedCapacity_city");
        public static readonly DataID Driven_TrapCapacity = new DataID("driven_TrapCapacity");
        public static readonly DataID Driven_TrapmakerTrainingCapacity = new DataID("driven_TrapmakerTrainingCapacity");
        public static readonly DataID Driven_TrainingSpeed = new DataID("driven_TrainingSpeed");
        public static readonly DataID Driven_ConstructionSpeed = new DataID("driven_ConstructionSpeed");
        public static readonly DataID Driven_TrapSpeed = new DataID("driven_TrapSpeed");
        public static readonly DataID Driven_ForgingSpeed = new DataID("driven_ForgingSpeed");
        public static readonly DataID Driven_ForgingSteelCost = new DataID("driven_ForgingSteelCost");
        public static readonly DataID Driven_FoodProtected = new DataID("driven_FoodProtected");
        public static readonly DataID Driven_WoodProtected = new DataID("driven_WoodProtected");
        public static readonly DataID Driven_StoneProtected = new DataID("driven_StoneProtected");
        public static readonly DataID Driven_IronProtected = new DataID("driven_IronProtected");
        public static readonly DataID Driven_MaxStamina = new DataID("driven_MaxStamina");
        public static readonly DataID Driven_ResearchSpeed = new DataID("driven_ResearchSpeed");
        public static readonly DataID Driven_CityDefense  = new DataID("driven_CityDefense");
        public static readonly DataID Driven_TroopLoad = new DataID("driven_TroopLoad");
        /// <summary>
        /// The property_ power fields are separate IDs from the driven_ ones; prefixes are only
        /// part of the hashed text.
        /// </summary>
        public static readonly DataID BuildingPowerProperty = new DataID("property_BuildingPower");
        public static readonly DataID ResearchPowerProperty = new DataID("property_ResearchPower");
        public static readonly DataID TroopPowerProperty = new DataID("property_TroopPower");
        public static readonly DataID TrapPowerProperty = new DataID("property_TrapPower");
        public static readonly DataID GearPowerProperty = new DataID("property_GearPower");
        public static readonly DataID LordPowerProperty = new DataID("property_LordPower");
        public static readonly DataID TitlePowerProperty = new DataID("property_TitlePower");

        //
        // Driven Properties - Unit Configuration, Defense and Security
        //

        public static readonly DataID Driven_TroopAttackVsNPCs = new DataID("driven_TroopAttackVsNPCs");
        /// <summary>
        /// Compared with ==, two of these fields are equal only if their IDs match; two different
        /// names that hashed to one ID would also compare equal, though registering both throws
        /// first when the service exists.
        /// </summary>
        public static readonly DataID Driven_TroopDefenseVsNPCs = new DataID("driven_TroopDefenseVsNPCs");
        public static readonly DataID Driven_TroopHealthVsNPCs = new DataID("driven_TroopHealthVsNPCs");
        public static readonly DataID Driven_TroopAttackVsSeatOfPower = new DataID("driven_TroopAttackVsSeatOfPower");
        public static readonly DataID Driven_TroopDefenseVsSeatOfPower = new DataID("driven_TroopDefenseVsSeatOfPower");
        public static readonly DataID Driven_TroopHealthVsSeatOfPower = new DataID("driven_TroopHealthVsSeatOfPower");
        public static readonly DataID Driven_CavalryAttack = new DataID("driven_CavalryAttack");
        public static readonly DataID Driven_CavalryDefense = new DataID("driven_CavalryDefense");
        public static readonly DataID Driven_CavalryHealth = new DataID("driven_CavalryHealth");
        public static readonly DataID Driven_InfantryAttack = new DataID("driven_InfantryAttack");
        public static readonly DataID Driven_InfantryDefense = new DataID("driven_InfantryDefense");
        public static readonly DataID Driven_InfantryHealth = new DataID("driven_InfantryHealth");
        public static readonly DataID Driven_RangedAttack = new DataID("driven_RangedAttack");
        public static readonly DataID Driven_RangedDefense = new DataID("driven_RangedDefense");
        public static readonly DataID Driven_RangedHealth = new DataID("driven_RangedHealth");
        public static readonly DataID Driven_SiegeAttack = new DataID("driven_SiegeAttack");
        public static readonly DataID Driven_SiegeDefense = new DataID("driven_SiegeDefense");
        public static readonly DataID Driven_SiegeHealth = new DataID("driven_SiegeHealth");
        public static readonly DataID Driven_DefenderAttack = new DataID("driven_DefenderAttack");
        public static readonly DataID Driven_DefenderDefense = new DataID("driven_DefenderDefense");
        public static readonly DataID Driven_DefenderHealth = new DataID("driven_DefenderHealth");
        public static readonly DataID Driven_TrapAttack = new DataID("driven_TrapAttack");
        public static readonly DataID Driven_TrapDefense = new DataID("driven_TrapDefense");
        public static readonly DataID Driven_TrapHealth = new DataID("driven_TrapHealth");
        public static readonly DataID Driven_TrapAttackVsInfantry = new DataID("driven_TrapAttackVsInfantry");
        public static readonly DataID Driven_TrapAttackVsCavalry = new DataID("driven_TrapAttackVsCavalry");
        public static readonly DataID Driven_TrapAttackVsArcher = new DataID("driven_TrapAttackVsArcher");
        /// <summary>
        /// Driven_WallHPS keeps its capitals in Name, while its ID is the hash of "driven_wallhps".
        /// </summary>
        public static readonly DataID Driven_WallHPS = new DataID("driven_WallHPS");

        //
        // Driven Properties - Marching And Resource Configuration
        //

        public static readonly DataID Driven_MarchingSpeedVsNPC = new DataID("driven_MarchingSpeedVsNPC");
        /// <summary>
        /// ToString on any field here includes Name, so logs show the original string alongside the
        /// numeric ID.
        /// </summary>
        public static readonly DataID Driven_MarchingSpeedVsResource = new DataID("driven_MarchingSpeedVsResource");
        public static readonly DataID Driven_MarchingSpeedVsSeatOfPower = new DataID("driven_MarchingSpeedVsSeatOfPower");
        public static readonly DataID Driven_MarchSlots = new DataID("driven_MarchSlots");
        public static readonly DataID Driven_MaxMarchSizeVsNPC = new DataID("driven_MaxMarchSizeVsNPC");
        public static readonly DataID Driven_MaxMarchSizeVsResource = new DataID("driven_MaxMarchSizeVsResource");
        public static readonly DataID Driven_FoodGathering = new DataID("driven_FoodGathering");
        public static readonly DataID Driven_WoodGathering = new DataID("driven_WoodGathering");
        public static readonly DataID Driven_StoneGathering = new DataID("driven_StoneGathering");
        public static readonly DataID Driven_IronGathering = new DataID("driven_IronGathering");
        public static readonly DataID Driven_GoldGathering  = new DataID("driven_GoldGathering");
        public static readonly DataID Driven_FoodGeneration = new DataID("driven_FoodGeneration");
        public static readonly DataID Driven_IronGeneration = new DataID("driven_IronGeneration");
        public static readonly DataID Driven_StoneGeneration = new DataID("driven_StoneGeneration");
        public static readonly DataID Driven_WoodGeneration = new DataID("driven_WoodGeneration");
        public static readonly DataID Driven_BarracksTrainingCapacity = new DataID("driven_BarracksTrainingCapacity");
        public static readonly DataID Driven_RangeTrainingCapacity = new DataID("driven_RangeTrainingCapacity");
        public static readonly DataID Driven_StableTrainingCapacity = new DataID("driven_StableTrainingCapacity");
        public static readonly DataID Driven_WorkshopTrainingCapacity = new DataID("driven_WorkshopTrainingCapacity");
        public static readonly DataID Driven_StaminaRegenRate = new DataID("driven_StaminaRegenRate");
        /// <summary>
        /// Last initializer in the class: once it runs, every field above is set and, if the
        /// service existed, registered, before the access that triggered initialization continues.
        /// </summary>
        public static readonly DataID Driven_PVECombatCasualtyReduction = new DataID("driven_PVECombatCasualtyReduction");
    }
}
