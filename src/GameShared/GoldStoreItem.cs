/*
 * Describes one gold store offer read from the "GoldStoreItem" sheet. Name, description, icon and
 * base and bonus values are mapped from worksheet columns. The purchase frequency is parsed by
 * hand from the "Purchase Frequency" column because that property has no WorksheetField mapping.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(PURCHASEFREQUENCY)]
    public class GoldStoreItem : StaticDataObject, IStaticDataObject
    {
        const string PURCHASEFREQUENCY = "Purchase Frequency";


        [JsonProperty]
        [WorksheetField]
        public string Name { get; set; }
        [JsonProperty]
        [WorksheetField]
        public string Description {get; set; }

        [JsonProperty]
        [WorksheetField]
        public string Icon { get; set; }

        [JsonProperty]
        [WorksheetField("Base Value")]
        public int ValueBase { get; set; }

        [JsonProperty]
        [WorksheetField("Bonus Value")]
        public int ValueBonus { get; set; }

        [JsonProperty]
        public PurchaseFrequency AllowedPurchaseFrequency { get; set; }

        public override string MainSheet { get { return "GoldStoreItem"; } }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            string stringPurchaseIntervalType = reader.GetString(PURCHASEFREQUENCY, "");
            // Enum.Parse is case-sensitive and throws when the cell text names no
            // PurchaseFrequency member, so a misspelled value stops this row's read.
            AllowedPurchaseFrequency = (PurchaseFrequency)Enum.Parse(typeof(PurchaseFrequency), stringPurchaseIntervalType);

        }

    }
}
