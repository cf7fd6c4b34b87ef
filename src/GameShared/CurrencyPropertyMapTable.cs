/*
 * Maps each currency figure (total and basic income, upkeep and several bonuses) to the DataID of
 * the property that holds it. The values are read from the CurrencyPropertyMap sheet, and Verify
 * checks the referenced IDs against PropertyTable. CurrencyPropertyMapTable stores these maps as a
 * StaticDataObjectTable.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CurrencyPropertyMap : StaticDataObject
    {
        public CurrencyPropertyMap()
        {
        }

        [JsonProperty]
        [WorksheetField("Total Income", false)]
        public DataID Income_Total { get; set; }

        [JsonProperty]
        [WorksheetField("Basic Income", false)]
        public DataID Income_Basic { get; set; }

        [JsonProperty]
        [WorksheetField("Upkeep", false)]
        public DataID Upkeep { get; set; }

        [JsonProperty]
        [WorksheetField("VIP Bonus", false)]
        public DataID Bonus_VIP { get; set; }

        [JsonProperty]
        [WorksheetField("Research Bonus", false)]
        public DataID Bonus_Research { get; set; }

        [JsonProperty]
        [WorksheetField("Ability Bonus", false)]
        public DataID Bonus_Ability { get; set; }

        [JsonProperty]
        [WorksheetField("Item Bonus", false)]
        public DataID Bonus_Item { get; set; }

        [JsonProperty]
        [WorksheetField("Cumulative Generation Bonus", false)]
        public DataID CumulativeGenerationBonus { get; set; }

        /// <summary>
        /// Sheet name this type reports to the worksheet import code.
        /// </summary>
        public override string MainSheet
        {
            get { return "CurrencyPropertyMap"; }
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Validate properties
            PropertyTable propTable = StaticDataProvider.Get<PropertyTable>();
            // Income_Total, Income_Basic and the four Bonus IDs are required: each must resolve to
            // an entry in PropertyTable, or an error is added. All failures are collected rather
            // than stopping at the first one.
            if (propTable.Get(Income_Total) == null)
            {
                ec.Add(string.Format("Income Total property string [{0}] is not a property", Income_Total.Name));
            }

            if (propTable.Get(Income_Basic) == null)
            {
                ec.Add(string.Format("Income Basic property string [{0}] is not a property", Income_Basic.Name));
            }

            // Upkeep is optional; DataID.Invalid means there is no upkeep property, and the lookup
            // is skipped.
            if (Upkeep != DataID.Invalid)
            {
                if (propTable.Get(Upkeep) == null)
                {
                    ec.Add(string.Format("Upkeep property string [{0}] is not a property", Upkeep.Name));
                }
            }

            if (propTable.Get(Bonus_Ability) == null)
            {
                ec.Add(string.Format("Bonus Ability property string [{0}] is not a property", Bonus_Ability.Name));
            }

            if (propTable.Get(Bonus_Item) == null)
            {
                ec.Add(string.Format("Bonus Item property string [{0}] is not a property", Bonus_Item.Name));
            }

            if (propTable.Get(Bonus_Research) == null)
            {
                ec.Add(string.Format("Bonus Research property string [{0}] is not a property", Bonus_Research.Name));
            }

            if (propTable.Get(Bonus_VIP) == null)
            {
                ec.Add(string.Format("Bonus VIP property string [{0}] is not a property", Bonus_VIP.Name));
            }
        }

        /// <summary>
        /// Only the base reader runs; no extra columns are read by hand for this type.
        /// </summary>
        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
        }
    }

    /// <summary>
    /// Table of currency property maps; it adds nothing to the base table.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CurrencyPropertyMapTable : StaticDataObjectTable<CurrencyPropertyMap>
    {
    }
}
