/*
 * Defines a trap unit read from a worksheet: descriptive text, combat stats, the combat class it
 * targets and its training requirements. On top of the base field mapping, reading parses two
 * parts by hand: the Target class, and a list of training costs built from four currency columns.
 * As an ICombatUnit, its own combat class is always Trap.
 */
using GameShared.Error;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Turbine;

namespace GameShared.Combat
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(new[] { TARGET, FOOD_COST, WOOD_COST, IRON_COST, STONE_COST })]
    public class TrapDef : StaticDataObject, ICombatUnit
    {
        const string TARGET = "Target";
        const string FOOD_COST = "Food Cost";
        const string WOOD_COST = "Wood Cost";
        const string IRON_COST = "Iron Cost";
        const string STONE_COST = "Stone Cost";

        // Read-only re-declaration of the base DID, and unlike the other members it carries no
        // JSON attribute.
        new public DataID DID
        {
            get { return base.DID; }
        }

        [JsonProperty]
        [WorksheetField("Friendly Name")]
        public string FriendlyName { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Description { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Icon { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public string Image { get; private set; }

        // Written even when it holds the enum's default value, so the target always appears in the
        // output.
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public CombatClass Target { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public int Tier { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public double Power { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public int Attack { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public int Defense { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public int Range { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public int Health { get; private set; }

        [JsonProperty]
        [WorksheetField("Required Building Level")]
        public int RequiredBuildingLevel { get; set; }

        [JsonProperty]
        public List<ItemQuantity> TrainingCosts { get; set; }

        [JsonProperty]
        [WorksheetField("Training Time")]
        public int TrainingTime { get; set; }

        // Fixed value with no setter, so it is written out but deserialization cannot change it.
        [JsonProperty]
        public CombatClass CombatClass
        {
            get { return CombatClass.Trap; }
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            var target = reader.GetStringNotNull(TARGET).Trim();
            // Parsing ignores case after trimming, so " trap" and "Trap" both match, while an
            // empty or unknown name throws.
            Target = (CombatClass)Enum.Parse(typeof(CombatClass), target, true);

            // Starts a fresh list on each read, so costs from an earlier read are not kept.
            TrainingCosts = new List<ItemQuantity>();
            ReadCurrency(reader, FOOD_COST, ReservedDataID.CurrencyFood, TrainingCosts);
            ReadCurrency(reader, WOOD_COST, ReservedDataID.CurrencyWood, TrainingCosts);
            ReadCurrency(reader, STONE_COST, ReservedDataID.CurrencyStone, TrainingCosts);
            ReadCurrency(reader, IRON_COST, ReservedDataID.CurrencyIron, TrainingCosts);
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }

        void ReadCurrency(WorksheetReader reader, string currency, DataID DID, List<ItemQuantity> list)
        {
            var cost = reader.GetInt(currency, 0);
            // Missing cells default to 0 and are skipped along with negative values. For example,
            // Food 100, Wood 0, Stone 50 and a blank Iron yield two costs, food then stone.
            if (cost <= 0)
                return;
            list.Add(new ItemQuantity(DID, cost));
        }
    }
}
