/*
 * Reads a treasure worksheet into nested treasure tables. Consecutive rows sharing a row name
 * become one TreasureTable, and within that table consecutive rows sharing a slot number become
 * one TreasureSlot. Each row's item column is resolved into an XP reward, an item, or a reference
 * to another treasure table, depending on whether and how it appears in the ItemTable.
 * Verification checks row values, slot numbering, that referenced tables exist, and that no table
 * reaches itself through its references.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameShared;

namespace GameShared
{
    /// <summary>
    /// Read in a row of the worksheet and store it.
    /// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    public class TreasureRow : IStaticDataObject
    {
        public virtual string MainSheet { get { return "Main"; } }

        /// <summary>
        /// Read from the worksheet but not serialized with the row; the enclosing TreasureSlot
        /// serializes the slot number.
        /// </summary>
        [WorksheetField("slot")]
        public int SlotID
        {
            get;
            private set;
        }

        [WorksheetField("weighting")]
        [JsonProperty("weight")]
        public int Weight
        {
            get;
            private set;
        }

        [WorksheetField("amount_min")]
        [JsonProperty("amount_min")]
        public int AmountMin
        {
            get;
            private set;
        }

        [WorksheetField("amount_max")]
        [JsonProperty("amount_max")]
        public int AmountMax
        {
            get;
            private set;
        }

        /// <summary>
        /// XP, Item and TreasureTable are not read from the sheet. ReadFromExcelWorksheet fills
        /// exactly one of them from OrigItem, and DefaultValueHandling.Ignore leaves unset values
        /// out of the JSON.
        /// </summary>
        [JsonProperty("XP", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DataID XP
        {
            get;
            private set;
        }

        [JsonProperty("item", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DataID Item
        {
            get;
            private set;
        }

        [JsonProperty("treasure_table", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DataID TreasureTable
        {
            get;
            private set;
        }

        /// <summary>
        /// The raw "item" column, used during import and in error messages but not serialized.
        /// </summary>
        [WorksheetField("item")]
        public DataID OrigItem
        {
            get;
            private set;
        }

        [WorksheetField("level")]
        [JsonProperty("level", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Level
        {
            get;
            private set;
        }

        [WorksheetField("Show In Client",true)]
        [JsonProperty("show_in_client")]
        public bool ShowInClient
        {
            get;
            private set;
        }

        /// <summary>
        /// TreasureTableTable skips a row for which this returns true before Verify and AddRow, so
        /// such a row never reaches a slot.
        /// </summary>
        public bool SkipRow()
        {
            // skip the row if weight is 0.
            if (Weight == 0)
            {
                return true;
            }
            return false;
        }

        public void Verify(ErrorCollector ec)
        {
            if (!(SlotID > 0))
            {
                ec.Add(String.Format("Slot ID has to be positive! Found [{0}]", SlotID));
            }
            if (AmountMin > AmountMax)
            {
                ec.Add(String.Format("Slot [{0}]: found AmountMin [{1}] > AmountMax [{2}]", SlotID, AmountMin, AmountMax));
            }

            if (Weight < 0)
            {
                ec.Add(String.Format("Slot [{0}]: Found negative weight [{1}]", SlotID, Weight));
            }

            // If it's an item, verify that it has a level (or not).
            if (Item != DataID.Invalid)
            {
                // Only rows resolved to an item reach this check. The item's HasLevel decides the
                // rule: items with a level need a nonzero Level, and all others must leave Level
                // at 0.
                ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

                Item itemData = itemTable.Get(this.Item);
                if (itemData == null)
                {
                    ec.Add(String.Format("Slot [{0}]: Somehow unable to find [{1}] in the ItemTable. Should be impossible.", SlotID, Item.Name));
                }
                else if (itemData.HasLevel())
                {
                    if(Level == 0)
                    {
                        ec.Add(String.Format("Slot [{0}]: [{1}] always needs to have a level, but one is not provided!", SlotID, Item.Name));
                    }
                } else
                {
                    if(Level != 0)
                    {
                        ec.Add(String.Format("Slot [{0}]: [{1}] must not have a level, but is being generated at level [{2}]", SlotID, Item.Name, Level));
                    }
                }
            }
        }

        public void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // Populate fills the worksheet-mapped properties first, so OrigItem is set before the
            // lookup below.
            WorksheetUtils.Populate(reader, this);
            ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
            Item item = itemTable.Get(OrigItem);
            // A name found in the ItemTable whose DefaultBag is the XP bag becomes XP, and any
            // other found item becomes Item. A name not found at all is taken as a treasure table
            // reference, which TreasureSlot.Verify checks later.
            if (item != null)
            {
                if (item.DefaultBag == ReservedDataID.XPBag)
                {
                    XP = OrigItem;
                }
                else
                {
                    Item = OrigItem;
                }
            }
            else
            {
                TreasureTable = OrigItem;
            }
        }
    }

    /// <summary>
    /// Contains a group of rows with the same slot id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TreasureSlot
    {
        /// <summary>
        /// Entries starts empty so AddRow can append at once; a slot that stays empty is reported
        /// by Verify.
        /// </summary>
        public TreasureSlot()
        {
            Entries = new List<TreasureRow>();
        }
        [JsonProperty("slot_id")]
        public int SlotID
        {
            get;
            set;
        }
        [JsonProperty("entries")]
        public List<TreasureRow> Entries
        {
            get;
            set;
        }
        public void Verify(ErrorCollector ec)
        {
            if (!(SlotID > 0))
            {
                ec.Add(String.Format("Slot ID has to be positive! Found [{0}]", SlotID));
            }
            
            if (Entries.Count == 0)
            {
                ec.Add(String.Format("Somehow ended up with an empty slot [{0}]", SlotID));
            }
            TreasureTableTable table = StaticDataProvider.Get<TreasureTableTable>();
            foreach(TreasureRow row in Entries)
            {
                // Only references with a non-null Name are looked up, and a reference missing from
                // the TreasureTableTable is reported.
                if(row.TreasureTable.Name != null)
                {
                    if(table.Get(row.TreasureTable) == null)
                    {
                        ec.Add(String.Format("Slot [{0}] has an invalid item entry [{1}]. It doesn't appear to be either an item or a treasure table.", SlotID, row.TreasureTable.Name));
                    }
                }
            }
            
        }

        /// <summary>
        /// Depth-first search for t among the tables this slot reaches, returning true at the first
        /// direct reference to t. Example: A references B and B references A; checking A expands B,
        /// records B's ID, finds A among B's rows and returns true.
        /// </summary>
        public bool ContainsReferenceTo(TreasureTable t, HashSet<long> visited)
        {
            TreasureTableTable table = StaticDataProvider.Get<TreasureTableTable>();
            foreach (TreasureRow r in Entries)
            {
                if (r.TreasureTable == t.DID)
                {
                    return true;
                }
                else if (r.TreasureTable.Name != null)
                {
                    var row = table.Get(r.TreasureTable);
                    // The null check guards the recursion, and visited.Add runs before recursing,
                    // so each table is expanded at most once and a cycle that does not include t
                    // cannot recurse forever.
                    if (row != null && visited.Add(r.TreasureTable.ID) && row.ContainsReferenceTo(t, visited))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TreasureTable : StaticDataObject
    {
        /// <summary>
        /// Slots starts empty; AddRow appends to it in worksheet order.
        /// </summary>
        public TreasureTable()
        {
            Slots = new List<TreasureSlot>();
        }
        [JsonProperty]
        public List<TreasureSlot> Slots
        {
            get;
            private set;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            HashSet<int> slotIDs = new HashSet<int>();
            
            foreach(TreasureSlot slot in Slots)
            {
                slot.Verify(ec);

                // Duplicates arise because AddRow only merges a row into the last slot. Example:
                // slot numbers 1, 1, 2, 1 in that order give slots [1, 2, 1], and the second slot
                // 1 is reported here with its first row's item name.
                if (!slotIDs.Add(slot.SlotID))
                {
                    if (slot.Entries.Count > 0)
                    {
                        ec.Add(String.Format("Duplicate slot detected: [{0}] ([{1}])", slot.SlotID, slot.Entries[0].OrigItem.Name));
                    }
                    else
                    {
                        ec.Add(String.Format("Duplicate empty slot detected: [{0}]", slot.SlotID));
                    }
                }
            }
        }

        /// <summary>
        /// Takes a row and puts it in the appropriate slot.
        /// </summary>
        /// <param name="tr"></param>
        public void AddRow(TreasureRow tr, ErrorCollector ec)
        {
            // Only the most recent slot is compared, so rows of one slot must be adjacent in the
            // sheet to share a TreasureSlot.
            int count = Slots.Count;
            TreasureSlot slot = null;

            if (count == 0 
                || !(Slots[count - 1].SlotID == tr.SlotID))
            {
                // create a new slot since this is the first one, or rows aren't next to each other.
                slot = new TreasureSlot();
                slot.SlotID = tr.SlotID;
                Slots.Add(slot);
            }
            else
            {
                // Found a row with the correct slot id.
                slot = Slots[count-1];
            }
            slot.Entries.Add(tr);
        }

        public bool ContainsReferenceTo(TreasureTable table, HashSet<long> visited)
        {
            foreach (var slot in Slots)
            {
                if (slot.ContainsReferenceTo(table, visited)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Starts a fresh visited set and asks whether this table can reach itself through its
        /// slots' treasure-table references.
        /// </summary>
        public bool HasCyclicDependency()
        {
            HashSet<long> visited = new HashSet<long>();
            return ContainsReferenceTo(this, visited);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TreasureTableTable : StaticDataObjectTable<TreasureTable>
    {
        public void ReadFromExcelWorksheet(Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            // Rows are read in sheet order; each row whose name differs from the previous row's
            // starts a new TreasureTable.
            WorksheetReader r = WorksheetReader.Create<TreasureRow>(i_worksheets);
            TreasureTable t = null;

            while (r.Advance())
            {
                DataID did = DataID.GetOrCreate(r.GetCurrentRowName());

                if (t == null || t.DID != did)
                {
                    t = new TreasureTable();
                    t.DID = did;
                    try
                    {
                        // A name already in Objects makes Add throw. The failure is recorded with
                        // line number r.CurrentRow + 2, and reading continues.
                        Objects.Add(did.ID, t);
                    }
                    catch(Exception e)
                    {
                        ec.Add(string.Format("Line: {0}: error adding treasure table {1}: {2}", r.CurrentRow + 2, did.Name, e.Message));
                    }
                }

                TreasureRow row = new TreasureRow();
                // The row is read before SkipRow is checked, so a table whose rows all have weight
                // 0 is still registered, with no slots.
                row.ReadFromExcelWorksheet(r, ec.Call(string.Format("Read {0}", did.Name)));

                if (row.SkipRow()) { continue; }

                row.Verify(ec.Call(string.Format("Verify Row {0} (Item: {1})", did.Name, row.OrigItem.Name)));
                t.AddRow(row, ec);
            }
        }

        /// <summary>
        /// Import goes through the row-grouping reader above.
        /// </summary>
        public override void ImportWorksheets(IWorksheetImportManager importManager, Dictionary<string, string[,]> i_worksheets, ErrorCollector ec)
        {
            ReadFromExcelWorksheet(i_worksheets, ec);
        }

        public override void Verify(ErrorCollector ec)
        {
            foreach(var kvp in Objects)
            {
                TreasureTable table = kvp.Value;
                // Each table gets its own error context named after it before its slots are
                // checked.
                table.Verify(ec.Call(String.Format("Verify Treasure Table {0}", table.DID.Name)));

                // Verify that there's no cyclic dependency in here to avoid infinite loops.
                if (table.HasCyclicDependency())
                {
                    ec.Add(String.Format("Cyclic dependency detected for {0}", table.DID.Name));
                }
            }
        }
    }
}
