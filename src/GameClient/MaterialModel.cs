/*
 * Mirrors the inventory cache's material bag as one entry per material and level, and keeps a
 * sorted list of the entries the player holds any of. The constructor reads the bag once and then
 * subscribes to inventory updates. Each material-bag update writes its items' ids and quantities
 * into their entries, then rebuilds the sorted list from scratch. Entries are made on first use
 * and stay in the dictionary at zero quantity, so views bound to an entry keep getting its
 * changes.
 */
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// The crafting materials the player holds, one entry per material and level, kept up to date
    /// from the material bag of the inventory cache.
    /// </summary>
    public class MaterialModel : NotificationObject
    {
        /// <summary>
        /// Keyed by material; each array holds one entry per level, indexed by level, and its
        /// length is fixed when it is made.
        /// </summary>
        private readonly Dictionary<DataID, MaterialModelEntry[]> materials = new Dictionary<DataID, MaterialModelEntry[]>();
        private NotifyList<MaterialModelEntry> sortedMaterialList = new NotifyList<MaterialModelEntry>();
        private InventoryCache inventoryCache;

        /// <summary>
        /// The number of levels a material has (the game's quality count).
        /// </summary>
        public static int MaterialMaxLevel
        {
            get { return (int)StaticDataProvider.Get<GameConstantTable>().Get(ReservedDataID.GameConstantQualityCount).Value; }
        }

        public MaterialModel(InventoryCache inventoryCache, ILogManager logManager)
        {
            this.inventoryCache = inventoryCache;
            Log = logManager.GetLogger<MaterialModel>();

            // The bag is read before subscribing, so the entries are filled before any update
            // handler can run.
            UpdateFromInventory(inventoryCache.GetItems((long)ReservedDataID.MaterialBag));
            inventoryCache.InventoryUpdated += HandleInventoryUpdate;
        }

        private ILogger Log { get; set; }

        /// <summary>
        /// Every material entry the player has any of, by the materials' sort priority, then level.
        /// </summary>
        public NotifyList<MaterialModelEntry> SortedMaterialList
        {
            get { return sortedMaterialList; }
            private set { SetProperty(ref sortedMaterialList, value, "SortedMaterialList"); }
        }

        /// <summary>
        /// The entries of one material, one per level, lowest level first.
        /// </summary>
        public MaterialModelEntry[] GetOrCreateMaterialList(DataID materialDID)
        {
            MaterialModelEntry[] entries;
            if (!materials.TryGetValue(materialDID, out entries))
            {
                // The length comes from the quality count at the time the array is made; with a
                // count of 5 the entries hold levels 0 to 4.
                entries = new MaterialModelEntry[MaterialMaxLevel];
                for (int level = 0; level < entries.Length; ++level)
                {
                    entries[level] = new MaterialModelEntry(materialDID, level);
                }
                materials.Add(materialDID, entries);
            }
            return entries;
        }

        private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
        {
            if (args.BagType == ReservedDataID.MaterialBag)
            {
                UpdateFromInventory(args.BagContents);
            }
        }

        private void UpdateFromInventory(IList<InventoryItem> items)
        {
            // A null bag changes nothing and leaves the sorted list as it was.
            if (items == null)
            {
                return;
            }

            DataIDService didService = DataIDService.Current;
            foreach (InventoryItem item in items)
            {
                // The entries are made before the level check, so an item with a bad level still
                // adds a material whose entries all stay at zero.
                MaterialModelEntry[] entries = GetOrCreateMaterialList(didService.GetDataIDByID(item.item_def));
                if (item.level < 0 || item.level >= entries.Length)
                {
                    Log.Warn("Material {0} has level {1}, outside 0..{2}.", item.item_def, item.level, entries.Length - 1);
                    continue;
                }

                MaterialModelEntry entry = entries[item.level];
                // A deleted item zeroes its entry instead of removing it, so the next rebuild
                // drops it from the sorted list; materials not in items keep their earlier values.
                entry.ID = item.is_deleted ? 0 : item.id;
                entry.Quantity = item.is_deleted ? 0 : item.quantity;
            }

            RebuildSortedList();
        }

        private void RebuildSortedList()
        {
            List<MaterialModelEntry> held = new List<MaterialModelEntry>();
            foreach (MaterialModelEntry[] entries in materials.Values)
            {
                foreach (MaterialModelEntry entry in entries)
                {
                    if (entry.Quantity > 0)
                    {
                        held.Add(entry);
                    }
                }
            }

            // Ascending by sort priority, then level: priority 1 level 2, priority 1 level 0 and
            // priority 0 level 3 come out as 0/3, 1/0, 1/2. List.Sort is not stable, so entries
            // equal in both keys may come in any order.
            held.Sort((a, b) =>
            {
                int bySortPriority = a.MaterialStaticData.SortPriority.CompareTo(b.MaterialStaticData.SortPriority);
                return bySortPriority != 0 ? bySortPriority : a.Level.CompareTo(b.Level);
            });

            // The same list is cleared and refilled rather than replaced, so bindings on
            // SortedMaterialList see the changes as removals and additions.
            SortedMaterialList.Clear();
            foreach (MaterialModelEntry entry in held)
            {
                SortedMaterialList.Add(entry);
            }
        }
    }
}
