/*
 * Describes a new player's starting buildings, items and troops plus a peace shield duration, and
 * reads and checks them. Reading runs the base worksheet read first. It then fills three loadouts
 * from groups of numbered columns, pairing values by index and recording errors for blank or
 * unparsable cells instead of throwing. Verify checks each entry against the building, item and
 * troop tables. For buildings it also enforces the slot rules of each platform type and that no
 * two buildings share a slot.
 */
using System.Collections.Generic;
using GameShared.Combat;
using Newtonsoft.Json;
using GameShared;

namespace GameShared
{
    /// <summary>
    /// Defines the buildings, items and troops a new player starts with.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(new[]
    {
        BUILDING_DATAID,
        BUILDING_SLOT,
        ITEM_DATAID,
        ITEM_QUANTITY,
        ITEM_SLOT,
        TROOP_DATAID,
        TROOP_QUANTITY,
    })]
    public class NewPlayerInfo : StaticDataObject
    {
        #region Nested Classes

        // Pairs a troop ID with a count kept as long, matching the int64 parse in
        // ReadTroopLoadout.
        public class TroopEntry
        {
            [JsonProperty]
            public DataID Troop { get; set; }
            [JsonProperty]
            public long Quantity { get; set; }

            public TroopEntry(DataID troop, long quantity)
            {
                this.Troop = troop;
                this.Quantity = quantity;
            }

            public override string ToString()
            {
                return string.Format("{0} : {1}", Troop.Name, Quantity);
            }
        }
        #endregion

        #region Const

        // Each pattern ends in \d+, so one header stands for a numbered run of columns.
        // GetCollection returns one list per pattern, and lists of one kind are paired by index.
        // The same strings are registered in WorksheetExtraHeaders on the class.
        private const string BUILDING_DATAID        = @"{{Building DataID \d+}}";
        private const string BUILDING_SLOT          = @"{{Building Slot \d+}}";
        private const string ITEM_DATAID            = @"{{Item DataID \d+}}";
        private const string ITEM_QUANTITY          = @"{{Item Quantity \d+}}";
        private const string ITEM_SLOT              = @"{{Item Slot \d+}}";
        private const string TROOP_DATAID           = @"{{Troop DataID \d+}}";
        private const string TROOP_QUANTITY         = @"{{Troop Quantity \d+}}";
        #endregion

        #region Properties

        [JsonProperty]
        public List<BuildingEntry> BuildingLoadout { get; private set; }

        [JsonProperty]
        public List<ItemEntry> ItemLoadout { get; private set; }

        [JsonProperty]
        public List<TroopEntry> TroopLoadout { get; private set; }

        // Verify rejects negative values; 0 is accepted.
        [JsonProperty]
        [WorksheetField("Peace Shield Duration")]
        public int PeaceShieldDuration { get; private set; }
        #endregion

        #region Constructor

        // Lists start empty, so reading can append and Verify can iterate even when the sheet has
        // no loadout columns.
        public NewPlayerInfo()
            : base()
        {
            BuildingLoadout = new List<BuildingEntry>();
            ItemLoadout = new List<ItemEntry>();
            TroopLoadout = new List<TroopEntry>();
        }
        #endregion

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            if (PeaceShieldDuration < 0)
            {
                ec.Add(string.Format("Peace Shield Duration cannot be negative. Found [{0}].", PeaceShieldDuration));
            }

            //First check building loadouts.  First, verify that all entries are buildings.
            //Second, verify that all the building entries don't have conflicting slots (two buildings in the same slot).
            //Third, verify that all the building entries have a slot defined if they need it.

            //<PlatformType, <slot, entry>>
            var buildingSlots = new Dictionary<DataID, Dictionary<int, DataID>>();

            // The buildingSlots map above keys slot maps by platform type, so conflicts are
            // checked only among buildings of the same platform type.
            var buildingTable = StaticDataProvider.Get<BuildingTable>();
            foreach (var entry in BuildingLoadout)
            {
                var building = buildingTable.Get(entry.Building);
                if (building == null)
                {
                    ec.Add(string.Format("Entry is not a building {0}", entry.Building.Name));
                    // Unknown buildings are skipped because the platform checks below need the
                    // table record.
                    continue;
                }

                // Two types of Platforms: anything in the built-in slots is entitled to a slot entry
                //  and anything in the buildingFixed bag is entitled to no slot entry
                if (building.PlatformType == ReservedDataID.BuildingBagFixed)
                {
                    // Fixed-bag buildings are placed without a slot, so any slot given is an
                    // error, and they never enter the conflict map.
                    if (entry.Slot != null)
                    {
                        ec.Add(string.Format("No slot should be provided for [{0}] because it is in the buildingFixed bag, found [{1}]", entry.Building.Name, entry.Slot));
                    }
                    continue;
                }

                // Slot map for this building's platform type, holding the slots already claimed in
                // it.
                var entriesForPlatformType = buildingSlots.FindOrCreate(building.PlatformType);
                // Only the external bag accepts slotted buildings, and it needs a slot from 0 to
                // 30 inclusive; the else branch rejects every other platform type.
                if (building.PlatformType == ReservedDataID.BuildingBagExternal)
                {
                    if (entry.Slot == null)
                    {
                        ec.Add(string.Format("No slot provided for building [{0}], {1} expects a value 0-30", entry.Building.Name, building.PlatformType));
                        continue;
                    }

                    // Don't allow values outside the valid range
                    if (entry.Slot < 0 || entry.Slot > 30)
                    {
                        ec.Add(string.Format("Invalid slot provided [{0}] for building [{1}], {2} expects a value 0-30", entry.Slot, entry.Building.Name, building.PlatformType));
                        continue;
                    }
                }
                else
                {
                    ec.Add(string.Format("Unknown platform type for building [{0}]: {1}", entry.Building.Name, building.PlatformType));
                    continue;
                }

                //Confirm that no conflicting slots exist.
                if (entriesForPlatformType.ContainsKey(entry.Slot.Value))
                {
                    // The first building listed keeps the slot, and each later one claiming it is
                    // reported. For example, A then B at slot 4 reports B together with A, and A
                    // stays in slot 4.
                    ec.Add(string.Format("Slot already taken! {0} and {1} are both set to slot {2}",
                        entry.Building.Name,
                        entriesForPlatformType[entry.Slot.Value].Name,
                        entry.Slot));
                }
                else
                {
                    // Slot has a value here, because the only branch that reaches this line has
                    // already returned early on a null slot.
                    entriesForPlatformType[entry.Slot.Value] = entry.Building;
                }
            }

            var items = StaticDataProvider.Get<ItemTable>();
            foreach (var i in ItemLoadout)
            {
                var item = items.Get(i.Item);

                if (item == null)
                {
                    ec.Add(string.Format("DataID provided is not an item [{0}]", i.Item.Name));
                    continue;
                }

                // Quantity and slot errors do not skip the entry, so one item can produce both
                // messages.
                if (i.Quantity <= 0)
                {
                    ec.Add(string.Format("Invalid quantity provided [{0}] for item [{1}",
                        i.Quantity, i.Item.Name));
                }

                // A slot is optional for items; when present it must be 0 or more, and no upper
                // bound is checked here.
                if (i.Slot != null && 0 > i.Slot)
                {
                    ec.Add(string.Format("Invalid slot provided [{0}] for item [{1}]", i.Slot, i.Item.Name));
                }
            }

            var troopTable = StaticDataProvider.Get<TroopTable>();
            foreach (var troopEntry in TroopLoadout)
            {
                var troopDef = troopTable.Get(troopEntry.Troop);

                if (troopDef == null)
                {
                    ec.Add(string.Format("DataID provided is not a troop [{0}]", troopEntry.Troop.Name));
                    continue;
                }

                // Troop quantities must be at least 1.
                if (troopEntry.Quantity <= 0)
                {
                    ec.Add(string.Format("Invalid quantity provided [{0}] for item [{1}]",
                        troopEntry.Quantity, troopEntry.Troop.Name));
                }
            }
        }

        #region Reading from config

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // Base reading runs first, then the three loadouts. Each reader records its own
            // errors, and the later readers still run when an earlier one fails.
            base.ReadFromExcelWorksheet(reader, ec);

            ReadBuildingLoadout(reader, ec);
            ReadItemLoadout(reader, ec);
            ReadTroopLoadout(reader, ec);
        }

        /// <summary>
        /// Read building DIDs and slot numbers into lists of equal size.
        /// </summary>
        protected void ReadBuildingLoadout(WorksheetReader reader, ErrorCollector ec)
        {
            // Pairs the i-th DataID cell with the i-th slot cell. If the counts differ, nothing is
            // added and a single mismatch error is recorded.
            List<string> bDids = reader.GetCollection(BUILDING_DATAID);
            List<string> bSlots = reader.GetCollection(BUILDING_SLOT);

            int count = bDids.Count;

            if (bSlots.Count != count)
            {
                ec.Add(string.Format("Mismatched Building DataID and Building Slot counts! {0} DataIDs and {1} slots.", bDids.Count, bSlots.Count));
            }
            else
            {
                for (int i = 0; i < count; ++i)
                {
                    string did = bDids[i];
                    string slot = bSlots[i];

                    // A blank DataID cell skips that position; it is an error only if a slot was
                    // given there. Positions in messages are 1-based.
                    if (did == null)
                    {
                        if (slot != null)
                        {
                            ec.Add(string.Format("Found a building slot without a DataID {0}:[{1}]", i + 1, slot));
                        }
                        continue;
                    }

                    // A building without a slot is kept with a null slot, and Verify decides
                    // whether its platform type needs one.
                    if (slot == null)
                    {
                        BuildingLoadout.Add(new BuildingEntry(DataID.GetOrCreate(did), null));
                        continue;
                    }

                    int parsedSlot;
                    // An unparsable slot drops the building. For example, DataIDs [A, blank, C]
                    // with slots ["3", "5", blank] add A at slot 3 and C without a slot, and
                    // report position 2 as a slot without a DataID.
                    if (!int.TryParse(slot, out parsedSlot))
                    {
                        ec.Add(string.Format("Building {0}: Unable to convert slot [{1}] to an int32 value", i + 1, slot));
                        continue;
                    }

                    BuildingLoadout.Add(new BuildingEntry(DataID.GetOrCreate(did), parsedSlot));
                }
            }
        }

        /// <summary>
        /// Read item DIDs, amounts, and slot numbers into lists of equal size.
        /// </summary>
        protected void ReadItemLoadout(WorksheetReader reader, ErrorCollector ec)
        {
            // All three lists must be the same length, or the whole item loadout is skipped with
            // one error.
            List<string> iDids = reader.GetCollection(ITEM_DATAID);
            List<string> iAmounts = reader.GetCollection(ITEM_QUANTITY);
            List<string> iSlots = reader.GetCollection(ITEM_SLOT);

            int count = iDids.Count;

            if (iAmounts.Count != count || iSlots.Count != count)
            {
                ec.Add(string.Format("Mismatched Item DataID/Quantity/Slot counts! {0} DataIDs, {1} amounts, {2} slots.",
                    iDids.Count, iAmounts.Count, iSlots.Count));
            }
            else
            {
                for (int i = 0; i < count; ++i)
                {
                    string did = iDids[i];
                    string amount = iAmounts[i];
                    string slot = iSlots[i];

                    if (did == null)
                    {
                        if (amount != null)
                        {
                            ec.Add(string.Format("Item {0}: A quantity [{1}] was listed without an item", i + 1, amount));
                        }
                        if (slot != null)
                        {
                            ec.Add(string.Format("Item {0}: A slot [{1}] was listed without an item", i + 1, slot));
                        }
                        continue;
                    }

                    // Unlike the slot, a quantity is required; a missing quantity or one that is
                    // not an int64 drops the item.
                    if (amount == null)
                    {
                        ec.Add(string.Format("Item {0}: Found an item [{1}] without a quantity", i + 1, did));
                        continue;
                    }

                    long parsedAmount;
                    if (!long.TryParse(amount, out parsedAmount))
                    {
                        ec.Add(string.Format("Item {0}: Unable to convert quantity [{1}] to an int64 value", i + 1, amount));
                        continue;
                    }

                    //This is meant to be optional, so can be null
                    int? parsedSlot = null;
                    // A slot that is present but not an int32 drops the whole item rather than
                    // keeping it unslotted.
                    if (slot != null)
                    {
                        int slotInt = 0;
                        if (!int.TryParse(slot, out slotInt))
                        {
                            ec.Add(string.Format("Item {0}: Unable to convert slot [{1}] to an int32 value", i + 1, slot));
                            continue;
                        }

                        parsedSlot = slotInt;
                    }

                    ItemLoadout.Add(new ItemEntry(DataID.GetOrCreate(did), parsedAmount, parsedSlot));
                }
            }
        }

        protected void ReadTroopLoadout(WorksheetReader reader, ErrorCollector ec)
        {
            // Uses the same pairing as the other loadouts: the counts must match, blank DataIDs
            // are skipped, and each troop needs a quantity that parses as int64.
            var tDids = reader.GetCollection(TROOP_DATAID);
            var tAmounts = reader.GetCollection(TROOP_QUANTITY);

            int count = tDids.Count;

            if (tAmounts.Count != count)
            {
                ec.Add(string.Format("Mismatched Troop DataID and Troop Quantity counts! {0} DataIDs and {1} amounts.", tDids.Count, tAmounts.Count));
            }
            else
            {
                for (int i = 0; i < count; ++i)
                {
                    string did = tDids[i];
                    string amount = tAmounts[i];

                    if (did == null)
                    {
                        if (amount != null)
                        {
                            ec.Add(string.Format("Troop {0}: A quantity [{1}] was listed without a troop", i + 1, amount));
                        }
                        continue;
                    }

                    if (amount == null)
                    {
                        ec.Add(string.Format("Troop {0}: Found a troop [{1}] without a quantity", i + 1, did));
                        continue;
                    }

                    long parsedAmount;
                    if (!long.TryParse(amount, out parsedAmount))
                    {
                        ec.Add(string.Format("Troop {0}: Unable to convert quantity [{1}] to an int64 value", i + 1, amount));
                        continue;
                    }

                    // Whether the name refers to a troop is checked only later, in Verify against
                    // TroopTable.
                    TroopLoadout.Add(new TroopEntry(DataID.GetOrCreate(did), parsedAmount));
                }
            }
        }

        #endregion
    }
}
