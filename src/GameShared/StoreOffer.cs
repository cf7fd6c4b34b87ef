/*
 * Holds one store offer read from a worksheet row. The base reader fills the attribute-mapped
 * fields, and ReadFromExcelWorksheet then reads the extra Pricing Tier column. Verify runs after
 * reading. It checks the numeric ranges and looks up the Reward and each highlighted item in
 * RewardTable and ItemTable through StaticDataProvider, so those tables must be available when it
 * runs. Problems are added to the ErrorCollector, and checking carries on, so one offer can report
 * several errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameShared
{
    // Storage Object
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(PricingTierColumn)]
    public class StoreOffer : StaticDataObject
    {
        #region Constants

        /// <summary>
        /// The same constant names the column in the WorksheetExtraHeaders attribute and in the
        /// GetEnum call, so both always refer to one header.
        /// </summary>
        private const string PricingTierColumn = "Pricing Tier";

        #endregion

        public StoreOffer()
            : base()
        {
        }

        #region Fields / Properties

        /// <summary>
        /// Read from the "Pricing Tier" column by ReadFromExcelWorksheet, not by the field
        /// attributes.
        /// </summary>
        [JsonProperty("PricingTier")]
        public PricingTier OfferPricingTier { get; private set; }

        [JsonProperty]
        [WorksheetField("Priority")]
        public int Priority { get; private set; }

        [JsonProperty]
        [WorksheetField("Weight")]
        public int Weight { get; private set; }

        [JsonProperty]
        [WorksheetField("Category")]
        public DataID Category { get; private set; }

        [JsonProperty("Reward")]
        [WorksheetField("Reward")]
        public DataID OfferReward { get; private set; }

        [JsonProperty]
        [WorksheetField("Base Gold Awarded")]
        public long BaseGoldAwarded { get; private set; }

        [JsonProperty]
        [WorksheetField("Timer")]
        public int Timer { get; private set; }

        [JsonProperty]
        [WorksheetField("Cooldown")]
        public int Cooldown { get; private set; }

        [JsonProperty("MinKeepLevel")]
        [WorksheetField("Min Keep Level")]
        public int MinKeepLevel { get; private set; }

        [JsonProperty("MaxKeepLevel")]
        [WorksheetField("Max Keep Level")]
        public int MaxKeepLevel { get; private set; }

        [JsonProperty("QuantityLimit")]
        [WorksheetField("Quantity Limit")]
        public int QuantityLimit { get; private set; }

        /// <summary>
        /// The header here is a pattern with \d+ rather than a fixed name, so numbered Highlighted
        /// Item columns feed this list.
        /// </summary>
        [JsonProperty("HighlightedItems")]
        [WorksheetField(@"{{Highlighted Item \d+}}")]
        public List<DataID> HighlightedItems { get; private set; }

        #endregion

        #region Reading from file and verification

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // The base reader runs first and fills the attribute-mapped fields; only then is the
            // tier column read.
            base.ReadFromExcelWorksheet(reader, ec);
            try
            {
                // On a bad tier the error is recorded and the tier keeps its default value.
                OfferPricingTier = reader.GetEnum<PricingTier>(PricingTierColumn);
            }
            catch (Exception e)
            {
                // The message carries only the exception text, so the column is not named in the
                // error.
                ec.Add(string.Format("Error: {0}", e.Message));
            }
        }

        public override void Verify(ErrorCollector ec)
        {
            // Base checks run first, and their errors sit in the same collector as the checks
            // below.
            base.Verify(ec);

            // Weight must be at least 1 and Timer positive; Priority, Cooldown and QuantityLimit
            // may be 0.
            if (Weight <= 0)
            {
                ec.Add("Weight must be > 0");
            }

            // A Priority of 0 passes; only negative values are reported.
            if (Priority < 0)
            {
                ec.Add("Priority must be >= 0");
            }

            if (BaseGoldAwarded < 0)
            {
                ec.Add("Base Gold Awarded must be > 0");
            }

            if (Timer <= 0)
            {
                ec.Add("Timer must be > 0");
            }

            if (Cooldown < 0)
            {
                ec.Add("Cooldown must be >= 0");
            }

            if (MinKeepLevel < 0)
            {
                ec.Add("MinKeepLevel must be >= 0");
            }

            // Equal min and max is allowed and limits the offer to one keep level.
            if (MinKeepLevel > MaxKeepLevel)
            {
                // With Min Keep Level 5 and Max Keep Level 3, this records "MinKeepLevel 5 must be
                // <= MaxKeepLevel 3".
                ec.Add(string.Format("MinKeepLevel {0} must be <= MaxKeepLevel {1}", MinKeepLevel, MaxKeepLevel));
            }

            if (QuantityLimit < 0)
            {
                ec.Add("QuantityLimit must be >= 0");
            }

            {
                // The braces keep the reward variable local to this check. A Reward DataID that
                // the table cannot resolve gives null and is reported with its value.
                var reward = StaticDataProvider.Get<RewardTable>().Get(this.OfferReward);
                if (reward == null)
                {
                    ec.Add(string.Format("Contains a Reward [{0}] not in the rewards table", this.OfferReward));
                }
            }

            // The index i is kept so that a failing item can be reported by its position in the
            // list.
            for (int i = 0; i < HighlightedItems.Count; i++)
            {
                var hiliteItemDID = HighlightedItems[i];
                // Empty highlighted-item cells give DataID.Invalid and are skipped, so gaps in the
                // columns are allowed.
                if (hiliteItemDID == DataID.Invalid)
                    continue;

                var itemTable = StaticDataProvider.Get<ItemTable>();
                // Each non-empty highlighted item must exist in the item table; a missing one is
                // reported with its name and position.
                var item = itemTable.Get(hiliteItemDID);
                if (item == null)
                {
                    // Index shown 1-based to match the column numbering.
                    ec.Add(string.Format("Contains a highlighted item [{0}] not in the item table at Highlighted Item [{1}]", hiliteItemDID.Name, i + 1));
                }
            }

        }
        #endregion

    }
}
