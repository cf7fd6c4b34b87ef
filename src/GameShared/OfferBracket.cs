/*
 * Models offer brackets as ordered slots, each holding weighted rows for different pricing tiers,
 * and checks them at row, slot and bracket level. AddRow appends an incoming row to the last slot
 * when the slot number matches, and otherwise opens a new slot. OfferBracketRow fills its slot and
 * weight from the worksheet and reads its tier from a separate column. SkipRow flags zero-weight
 * rows for the caller to drop.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class OfferBracket : StaticDataObject
    {
        public OfferBracket()
            :base()
        {
            Slots = new List<OfferBracketSlot>();
        }

        [JsonProperty]
        public List<OfferBracketSlot> Slots { get; private set; }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            // Tracks the slot numbers seen so far; HashSet.Add returns false on a repeat.
            var slotIDs = new HashSet<int>();

            foreach (var slot in Slots)
            {
                slot.Verify(ec);

                // Repeats arise when rows for one slot number are not adjacent, because AddRow
                // merges only adjacent rows. The message names the tier of the repeated slot's
                // first row when it has one.
                if (!slotIDs.Add(slot.SlotID))
                {
                    if (slot.Entries.Count > 0)
                    {
                        ec.Add(string.Format("Duplicate slot detected: [{0}] ([{1}])", slot.SlotID, slot.Entries[0].Tier));
                    }
                    else
                    {
                        ec.Add(string.Format("Duplicate empty slot detected: [{0}]", slot.SlotID));
                    }
                }
            }
        }

        /// <summary>
        /// Grouping depends on row order. For example, slot numbers 1, 1, 2, 1 give three slots:
        /// slot 1 with two rows, slot 2, and slot 1 with one row. Verify then reports the last slot
        /// as a duplicate of slot 1.
        /// </summary>
        public void AddRow(OfferBracketRow tr, ErrorCollector ec)
        {
            int count = this.Slots.Count;
            OfferBracketSlot slotEntry = null;
            if (count == 0 || Slots[count - 1].SlotID != tr.SlotID)
            {
                slotEntry = new OfferBracketSlot();
                slotEntry.SlotID = tr.SlotID;
                Slots.Add(slotEntry);
            }
            else
            {
                slotEntry = Slots[count - 1];
            }
            slotEntry.Entries.Add(tr);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(TierColumn)]
    public class OfferBracketRow : IStaticDataObject
    {
        #region Consts
        const string TierColumn = "tier";
        #endregion

        public OfferBracketRow()
        {
        }

        #region Fields/Properties
        public virtual string MainSheet
        {
            get { return "Main"; }
        }

        [WorksheetField("slot")]
        public int SlotID { get; private set; }

        [WorksheetField("weighting"), JsonProperty("Weight")]
        public int Weight { get; private set; }

        [JsonProperty("Tier")]
        public PricingTier Tier { get; private set; }

        #endregion

        #region Public

        /// <summary>
        /// Rows with weight 0 are flagged, so the table reader drops them before verification and
        /// AddRow.
        /// </summary>
        public bool SkipRow()
        {
            if (Weight == 0)
                return true;

            return false;
        }

        public void Verify(ErrorCollector ec)
        {
            // Slot numbers must be 1 or more, so a slot of 0 or a negative slot fails.
            if (!(1 <= SlotID))
            {
                ec.Add(string.Format("Slot ID has to be positive! Found [{0}]", SlotID));
            }

            if (Weight < 0)
            {
                ec.Add(string.Format("Slot [{0}]: Found negative weight [{1}]", SlotID, Weight));
            }
        }

        public void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // Tier has no WorksheetField attribute and is read here from the extra tier column. If
            // that read fails, the message is recorded and Tier keeps its default value.
            WorksheetUtils.Populate(reader, this);

            try
            {
                Tier = reader.GetEnum<PricingTier>(TierColumn);
            }
            catch (Exception e)
            {
                ec.Add(string.Format("Error: {0}", e.Message));
            }
        }

        #endregion
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class OfferBracketSlot
    {
        public OfferBracketSlot()
        {
            Entries = new List<OfferBracketRow>();
        }

        [JsonProperty("SlotID")]
        public int SlotID { get; set; }

        [JsonProperty("Entries")]
        public List<OfferBracketRow> Entries { get; set; }

        public void Verify(ErrorCollector ec)
        {
            if (!(1 <= SlotID))
            {
                ec.Add(string.Format("Slot ID has to be positive! Found [{0}]", SlotID));
            }

            if (Entries.Count == 0)
            {
                ec.Add(string.Format("Somehow ended up with an empty slot [{0}]", SlotID));
            }

            // Maps each tier to its first row, so a later row with the same tier can be reported
            // with both weights.
            var tierEntries = new Dictionary<PricingTier, OfferBracketRow>();

            foreach (var entry in Entries)
            {
                OfferBracketRow row = null;
                if (tierEntries.TryGetValue(entry.Tier, out row))
                {
                    // The later row's weight is printed first, then the first row's weight.
                    ec.Add(string.Format("Duplicate tier detected: {0} present with weights {1} and {2}", entry.Tier, entry.Weight, row.Weight));
                    continue;
                }

                tierEntries.Add(entry.Tier, entry);
            }
        }
    }
}
