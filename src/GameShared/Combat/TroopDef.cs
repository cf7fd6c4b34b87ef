/*
 * Loads one troop type from a worksheet row and serializes its marked properties to JSON.
 * ReadFromExcelWorksheet lets the base class read first, then parses the combat class, builds
 * training and healing cost lists from four per-currency columns, and collects traits. Verify
 * later checks those lists against the item table and enforces minimum stats. Problems go to an
 * ErrorCollector instead of stopping the check, so one pass reports them all.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Newtonsoft.Json;

namespace GameShared.Combat
{
	/// <summary>
	/// OptIn means only [JsonProperty] members are serialized. The extra headers are the columns
	/// that ReadFromExcelWorksheet reads by hand instead of through WorksheetField.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(new string[] { COMBAT_CLASS,
										  FOOD_COST,
                                          WOOD_COST,
                                          IRON_COST,
                                          STONE_COST,
                                          FOOD_COST_HEALING,
                                          WOOD_COST_HEALING,
                                          IRON_COST_HEALING,
                                          STONE_COST_HEALING,
										  TRAIT })]
	public class TroopDef : StaticDataObject, ICombatUnit
	{
        private const string COMBAT_CLASS = "Combat Class";
        private const string FOOD_COST = "Food Cost";
        private const string WOOD_COST = "Wood Cost";
        private const string IRON_COST = "Iron Cost";
        private const string STONE_COST = "Stone Cost";
        private const string FOOD_COST_HEALING = "Food Cost Healing";
        private const string WOOD_COST_HEALING = "Wood Cost Healing";
        private const string IRON_COST_HEALING = "Iron Cost Healing";
        private const string STONE_COST_HEALING = "Stone Cost Healing";
        // Column pattern given to GetCollection. The doubled backslash becomes \d+ in the string,
        // so columns numbered after Trait, such as Trait 1 and Trait 12, all match.
        private const string TRAIT = "{{Trait \\d+}}";

        // Forwards to the base DID so the class meets ICombatUnit.DID.
        public DataID DID { get { return base.DID; } }

        [JsonProperty]
        [WorksheetField("Friendly Name", false)]
        public string FriendlyName { get; private set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public string Description { get; private set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public string Icon { get; private set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public string Image { get; private set; }

        // Include makes JSON write the value even when it is the default, Infantry (0). It has no
        // WorksheetField because ReadFromExcelWorksheet sets it from the Combat Class column.
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public CombatClass CombatClass { get; private set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public int Tier { get; private set; }

        // Verify rejects zero or negative Power.
        [JsonProperty]
		[WorksheetField(null, false)]
		public double Power { get; private set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public int Attack { get; private set; }

        // Verify requires a positive value only when CombatClass is Siege.
        [JsonProperty]
        [WorksheetField(null, false)]
		public double WallDamage { get; private set; }

        // Not read from the worksheet or set in this class, so it stays 0 unless set elsewhere or
        // loaded from JSON.
        [JsonProperty]
        public float AttackPercentage { get; set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public int Defense { get; private set; }

        [JsonProperty]
        public float DefensePercentage { get; set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public int Range { get; private set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public int Health { get; private set; }

        [JsonProperty]
        public float HealthPercentage { get; set; }

        [JsonProperty]
		[WorksheetField(null, false)]
		public int Speed { get; private set; }

        // Verify requires Load above 0.
        [JsonProperty]
		[WorksheetField(null, false)]
		public int Load { get; private set; }

        // Mapped to the "Int Upkeep" column, while the "Upkeep" column feeds FloatUpkeep below.
        [JsonProperty]
        [WorksheetField("Int Upkeep", false)]
        public int Upkeep { get; private set; }

        // Verify reports only negative values, so 0 passes.
        [JsonProperty]
        [WorksheetField("Upkeep", false)]
        public float FloatUpkeep { get; private set; }
        
        // Rebuilt on every read and holds only currencies with a nonzero cell, in the order food,
        // wood, stone, iron.
        [JsonProperty]
        public List<ItemQuantity> TrainingCosts { get; set; }

        [JsonProperty]
        public List<ItemQuantity> HealingCosts { get; set; }

        // Stays null when no trait column has a value, so readers must allow for null.
        [JsonProperty]
		public List<DataID> Traits { get; set; }
		
        [JsonProperty]
        [WorksheetField("Healing Time", false)]
        public float HealingTime { get; set; }
		
		[JsonProperty]
        [WorksheetField("Required Building Level", false)]
        public int RequiredBuildingLevel { get; set; }
		
        [JsonProperty]
        [WorksheetField("Training Time", false)]
        public int TrainingTime { get; set; }
		
		[JsonProperty]
        [WorksheetField("Healing Priority", false)]
        public int HealingPriority { get; set; }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // The base class reads its part of the row before the hand-read columns below.
            base.ReadFromExcelWorksheet(reader, ec);

            // The trimmed name is parsed ignoring case, so " siege " gives Siege. An unknown or
            // empty name makes Enum.Parse throw.
            string cls = reader.GetStringNotNull(COMBAT_CLASS).Trim();
            CombatClass = (CombatClass)Enum.Parse(typeof(CombatClass), cls, true);

            // A fresh list replaces any earlier one. For example, Food Cost 500 with the other
            // cost cells at 0 gives the single entry (CurrencyFood, 500).
            TrainingCosts = new List<ItemQuantity>();
            ReadCurrency(reader, FOOD_COST, ReservedDataID.CurrencyFood, TrainingCosts);
            ReadCurrency(reader, WOOD_COST, ReservedDataID.CurrencyWood, TrainingCosts);
            ReadCurrency(reader, STONE_COST, ReservedDataID.CurrencyStone, TrainingCosts);
            ReadCurrency(reader, IRON_COST, ReservedDataID.CurrencyIron, TrainingCosts);

            HealingCosts = new List<ItemQuantity>();
            ReadCurrency(reader, FOOD_COST_HEALING, ReservedDataID.CurrencyFood, HealingCosts);
            ReadCurrency(reader, WOOD_COST_HEALING, ReservedDataID.CurrencyWood, HealingCosts);
            ReadCurrency(reader, STONE_COST_HEALING, ReservedDataID.CurrencyStone, HealingCosts);
            ReadCurrency(reader, IRON_COST_HEALING, ReservedDataID.CurrencyIron, HealingCosts);
			
			// Copied into a list so it can be counted. Traits is assigned only when at least one
			// value is found.
			List<string> rawTraits = new List<string>(reader.GetCollection<string>(TRAIT, true));
			if (rawTraits.Count > 0)
			{
				Traits = new List<DataID>();
				for (int i = 0; i < rawTraits.Count; ++i)
				{
					// Each raw string becomes a DataID through GetOrCreate, kept in column order.
					Traits.Add(DataID.GetOrCreate(rawTraits[i]));
				}
			}
        }

        // Adds one cost entry for the column unless its value is 0, which is also the default
        // GetInt falls back to. Negative values are kept here and flagged later by
        // VerifyWalletCostList.
        private void ReadCurrency(WorksheetReader reader, string currency, DataID DID, List<ItemQuantity> list)
        {
            int val = reader.GetInt(currency, 0);
            if (val == 0)
                return;

            list.Add(new ItemQuantity(DID, val));
        }

        // Runs the base checks, both cost lists and then the minimum stats, adding every problem
        // found. Both lists must be non-null here, because VerifyWalletCostList enumerates them.
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Each list is checked against a collector obtained through ec.Call with that list's
            // label.
            VerifyWalletCostList(TrainingCosts, ec.Call("Training Costs"));
            VerifyWalletCostList(HealingCosts, ec.Call("Healing Costs"));
            VerifyMinimumValues(ec);
        }

        // Checks the stat floors: a Siege troop needs WallDamage above 0, Load and Power must be
        // above 0, and FloatUpkeep must not be negative. For example, Load 0 and Power 1.5 yield
        // one error.
        private void VerifyMinimumValues(ErrorCollector ec)
        {
            if (CombatClass == CombatClass.Siege && WallDamage <= 0)
            {
                ec.Add(string.Format("WallDamage for a siege type cannot be zero or empty: {0}", DID.Name));
            }

            if (!(Load > 0))
            {
                ec.Add(string.Format("Load cannot be zero or empty: {0}", DID.Name));
            }

            if (Power <= 0)
            {
                ec.Add(string.Format("Power cannot be zero or empty: {0}", DID.Name));
            }

            if (FloatUpkeep < 0)
            {
                ec.Add(string.Format("Upkeep cannot be empty: {0}", DID.Name));
            }
        }

        // For each cost, the quantity must be positive, the item must exist in the ItemTable, and
        // the item's default bag must be the wallet bag.
        private void VerifyWalletCostList(List<ItemQuantity> costs, ErrorCollector ec)
        {
            // Fetched once and reused for every entry in the list.
            ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
            foreach (ItemQuantity iq in costs)
            {
                // ReadCurrency never adds a 0, so from a worksheet only negative values reach this
                // check. Lists assigned through the public setters or JSON can hold anything.
                if (!(iq.Quantity > 0))
                {
                    ec.Add(string.Format("Invalid quantity [{0}] of [{1}]", iq.Quantity, iq.Item.Name));
                }

                Item item = itemTable.Get(iq.Item);
                if (item == null)
                {
                    ec.Add(string.Format("Invalid item [{0}]", iq.Item.Name));
                    // Skips the bag check, which would need the missing item.
                    continue;
                }

                if (item.DefaultBag != ReservedDataID.WalletBag)
                {
                    ec.Add(string.Format("Cost item [{0}] has default bag [{1}] which is not supported. Has to be [{2}]", iq.Item.Name, item.DefaultBag.Name, ReservedDataID.WalletBag.Name));
                }
            }
        }
    }
}
