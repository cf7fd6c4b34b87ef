/*
 * Describes one store catalog entry from the "Catalog" sheet: its category, visibility, hot flag,
 * gold cost, the item sold and an optional ripcord export name. The category comes from a separate
 * "Category" column parsed as a CatalogCategory. Verify also checks that any ripcord name is
 * present in the RipcordTable.
 */
using System;
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(CATEGORY)]
    public class StoreItemEntry : StaticDataObject, IStaticDataObject
    {
        const string CATEGORY = "Category";
        
        [JsonProperty]
        public CatalogCategory Category { get; private set; }
        [JsonProperty]
        [WorksheetField("HideInStore")]
        public bool HideInStore { get; private set; }
        [JsonProperty]
        [WorksheetField]
        public bool Hot { get; private set; }
        /// <summary>
        /// Serialized alongside GoldCost as a narrowed int view of the same value.
        /// </summary>
        [JsonProperty]
        public int Cost { get { return (int)GoldCost; } }
        [JsonProperty]
        [WorksheetField("Cost")]
        public long GoldCost { get; private set; }


        [JsonProperty]
        [WorksheetField("ItemName")]
        public DataID Item { get; private set; }
        [JsonProperty]
        [WorksheetField("RipcordExportName")]
        public string RipcordName { get; private set; }

        public override string MainSheet { get { return "Catalog"; } }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Verify ripcord export name exists in the ripcord table.
            VerifyRipcordExportNameExistsInRipcordTable(ec);
        }

        private void VerifyRipcordExportNameExistsInRipcordTable(ErrorCollector ec)
        {
            // No extra verification needed if the spreadsheet doesn't fill in this entry.
            if (String.IsNullOrEmpty(this.RipcordName)) { return; }

            // Check Ripcord Name saved in ripcord table.
            RipcordTable ripcordTable = StaticDataProvider.Get<RipcordTable>();
            // The name is turned into a DataID with GetOrCreate before the lookup, so the check
            // compares IDs rather than strings.
            if (!ripcordTable.Contains(DataID.GetOrCreate(this.RipcordName)))
            {
                ec.Add($"Ripcord export name '{this.RipcordName}' does not exist in the RipcordTable. Check spelling or add that ripcord to the RipcordTable.");
            }
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);
            // The cell must hold the exact name of a CatalogCategory member; any other text makes
            // Enum.Parse throw.
            this.Category = (CatalogCategory)Enum.Parse(typeof(CatalogCategory), reader.GetStringNotNull(CATEGORY));
        }
    }
}
