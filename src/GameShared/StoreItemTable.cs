/*
 * Indexes store entries by catalog category after loading. PostProc creates a bucket for every
 * CatalogCategory value and then sorts each entry into hot or regular lists. Verify requires the
 * two reserved teleport catalog entries to be present.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [ExcludeFromDataIDRemovalValidation]
    public class StoreItemTable : StaticDataObjectTable<StoreItemEntry>
    {
        [JsonProperty]
        public Dictionary<CatalogCategory, StoreItemEntries> SortedCatalog;

        public override void PostProc(ErrorCollector ec)
        {
            base.PostProc(ec);
            // Prefilling every enum value lets BuildCategoryList index SortedCatalog by any
            // entry's category without checking for a missing key.
            SortedCatalog = new Dictionary<CatalogCategory, StoreItemEntries>();

            foreach (CatalogCategory cat in Enum.GetValues(typeof(CatalogCategory)))
            {
                SortedCatalog.Add(cat, new StoreItemEntries());
            }

            BuildCategoryList();
        }

        private void BuildCategoryList()
        {
            foreach (StoreItemEntry entry in Objects.Values)
            {
                // A hot entry is listed twice, in the Hot bucket and in its own category's
                // HotList; a non-hot entry appears only in its category's RegularList.
                if (entry.Hot)
                {
                    SortedCatalog[CatalogCategory.Hot].HotList.Add(entry);
                    SortedCatalog[entry.Category].HotList.Add(entry);
                } else
                {
                    SortedCatalog[entry.Category].RegularList.Add(entry);
                }
            }
        }

        public StoreItemEntry GetEntryForItemDID(DataID itemDID)
        {
            // Linear scan over all entries that returns the first entry selling itemDID in
            // dictionary order, or null when none does.
            foreach(StoreItemEntry entry in Objects.Values)
            {
                if(entry.Item == itemDID)
                {
                    return entry;
                }
            }
            return null;
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            var mustHaveItemDIDs = new List<DataID> { ReservedDataID.RandomTeleportCatalogEntry, ReservedDataID.AdvancedTeleportCatalogEntry };

            foreach(DataID myDid in mustHaveItemDIDs)
            {
                // Objects is keyed by the numeric ID, so the check uses myDid.ID rather than the
                // DataID itself.
                if (!Objects.ContainsKey(myDid.ID))
                {
                    ec.Add($"Store Item Table must contain [{myDid.Name}]");
                }
            }
        }

        public class StoreItemEntries
        {
            public List<StoreItemEntry> HotList { get; set; }
            public List<StoreItemEntry> RegularList { get; set; }

            public StoreItemEntries()
            {
                HotList = new List<StoreItemEntry>();
                RegularList = new List<StoreItemEntry>();
            }
        }
    }
}
