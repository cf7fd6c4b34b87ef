/*
 * Keeps the client's view of builder slots in step with the builder bag in the inventory cache. On
 * construction and on each builder-bag inventory event, UpdateBuildersFromCache rebuilds three
 * things: a slot-keyed map of entries, a bindable list that also holds unowned placeholder slots,
 * and a queue of busy builders sorted by seconds remaining. It then recomputes the owned count and
 * the next builder to free up. Query methods read the map or the list to decide whether a builder
 * can be used or bought. The dialog methods pick an inventory item or a shop item for a slot and
 * hand it to shared dialog helpers.
 */
using GameShared;
using System;
using System.Collections.Generic;

using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

using Newtonsoft.Json;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.UI;


namespace GameClient
{
    [JsonObject(MemberSerialization.OptIn), Service]
    class BuilderModel: NotificationObject
    {
        private Int32 numBuilders;
        private BuilderModelEntry nextAvailableBuilder;
        /// <summary>
        /// Keyed by slot, so reading Values yields entries in ascending slot order; it holds only
        /// slots present in the last builder bag read.
        /// </summary>
        private SortedDictionary<long, BuilderModelEntry> builderEntries = new SortedDictionary<long, BuilderModelEntry>();
        private INotifyList<BuilderModelEntry> builderList = new NotifyList<BuilderModelEntry>();
        /// <summary>
        /// Indexed by slot number: slots 1 and 2 map to the shop items offered when no usable
        /// inventory item is held, while slot 0 maps to DataID.Invalid.
        /// </summary>
        public List<DataID> slotToItem = new List<DataID> { DataID.Invalid, ReservedDataID.Builder2Item, ReservedDataID.Builder3Item };
        /// <summary>
        /// Kept in ascending SecondsRemaining order by AddNewBuilderInProgress; an entry found here
        /// by slot is reused on the next rebuild instead of being recreated.
        /// </summary>
        private NotifyList<BuilderModelEntry> buildersInProgress = new NotifyList<BuilderModelEntry>();


        /// <summary>
        /// ExpectedMaxBuilders and Log are set before the first rebuild because
        /// UpdateBuildersFromCache uses the former to add placeholder slots and the latter to
        /// report unexpected bag items.
        /// </summary>
        public BuilderModel(InventoryCache inventoryCache)  : base()
        {
            Log = LogManager.GetLogger<BuilderModel>();
            ExpectedMaxBuilders = (int)StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("ExpectedMaxBuilders")).Value;
            inventoryCache.InventoryUpdated += HandleInventoryUpdate;
            UpdateBuildersFromCache(inventoryCache.GetItems(ReservedDataID.BuilderBag));
        }


        public int ExpectedMaxBuilders { get; set; }


        public INotifyList<BuilderModelEntry> BuilderList
        {
            get { return builderList; }
            set { SetProperty(ref builderList, value); }
        }

        public Int32 NumBuilders
        {
            get { return numBuilders; }
            set { SetProperty(ref numBuilders, value); }
        }

        public BuilderModelEntry NextAvailableBuilder
        {
            get { return nextAvailableBuilder; }
            set { SetProperty(ref nextAvailableBuilder, value); }
        }

        public NotifyList<BuilderModelEntry> BuildersInProgress
        {
            get { return buildersInProgress; }
            set { SetProperty(ref buildersInProgress, value); }
        }

        /// <summary>
        /// Computed on each read with no backing field, so its change notification is raised by
        /// hand at the end of UpdateBuildersFromCache; placeholders are unowned and never count.
        /// </summary>
        public int NumBuildersOwned
        {
            get
            {
                int numOwned = 0;
                for (int i = 0; i < BuilderList.Count; ++i)
                {
                    if (BuilderList[i].IsOwned)
                        ++numOwned;
                }

                return numOwned;
            }
        }

        public bool CanAddBuilder
        {
            get
            {
                return NumBuildersOwned < ExpectedMaxBuilders;
            }
        }
        public static BuilderModel Current
        {
            get { return ServiceProvider.Current.GetRequiredService<BuilderModel>(); }
        }


        private ILogger Log { get; set; }


        /// <summary>
        /// The sender must be the InventoryCache itself, since it is cast to read the full bag;
        /// events for other bags are ignored.
        /// </summary>
        private void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
        {
            if (args.BagType == ReservedDataID.BuilderBag)
            {
                // The event holds only the changed items, so the whole bag is read from the cache.
                UpdateBuildersFromCache(((InventoryCache)sender).GetItems(ReservedDataID.BuilderBag));
            }
        }

        /// <summary>
        /// Rebuilds in three passes: map bag items to entries by slot, refill BuilderList from the
        /// map, then append placeholders for the slots from 0 to ExpectedMaxBuilders-1 that the bag
        /// lacks.
        /// </summary>
        private void UpdateBuildersFromCache(IList<InventoryItem> builderBag)
        {
            builderEntries.Clear();
            for (int i = 0; i < builderBag.Count; ++i)
            {
                InventoryItem item = builderBag[i];
                // An entry still queued as in progress keeps its object across rebuilds; otherwise
                // a fresh entry is made and queued, to be dropped again below if it turns out
                // idle.
                BuilderModelEntry builderModelEntry = GetBuilderIfInProgress(item.slot);
                if (builderModelEntry == null)
                {
                    builderModelEntry = new BuilderModelEntry(item);
                    AddNewBuilderInProgress(builderModelEntry);
                }

                // The map is cleared above, so only slots present in this bag keep an entry.
                builderEntries[item.slot] = builderModelEntry;

                if (!builderModelEntry.IsOwned)
                {
                    Log.Error("BuilderModel told to update with an item in the builder bag that was neither a permanent nor temporary builder");
                }
                // A ProducingID of 0 means the builder is idle, so it leaves the in-progress
                // queue.
                builderModelEntry.UpdateFromInventoryItem(item);
                if (builderModelEntry.ProducingID == 0)
                {
                    RemoveBuilderFromInProgress(builderModelEntry.Slot);
                }
            }

            // Example: bag slots 0 and 2 with ExpectedMaxBuilders 3 give [slot 0, slot 2,
            // placeholder slot 1], so placeholders follow owned entries rather than sitting in
            // slot order.
            BuilderList.Clear();
            foreach (var builder in builderEntries.Values)
            {
                BuilderList.Add(builder);
            }

            var newBuilder = new BuilderModelEntry(0);
            for (int i = 0; i < ExpectedMaxBuilders; i++)
            {
                if (!builderEntries.TryGetValue(i, out newBuilder))
                {
                    BuilderList.Add(new BuilderModelEntry(i));
                }
            }

            // Must follow the BuilderList refill because SetNumBuilders reads that list.
            SetNumBuilders();
            RaisePropertyChanged("NumBuildersOwned");
        }

        /// <summary>
        /// Inserts before the first entry with more seconds remaining; equal values go after
        /// existing ones. Example: queue [10, 30] and a new 20 gives [10, 20, 30]; an empty queue
        /// or a value of 30 or more appends.
        /// </summary>
        private void AddNewBuilderInProgress(BuilderModelEntry builder)
        {
            bool findInsertionIndex = false;
            for (int i = 0; i < BuildersInProgress.Count; ++i)
            {
                if (builder.SecondsRemaining < BuildersInProgress[i].SecondsRemaining)
                {
                    findInsertionIndex = true;
                    BuildersInProgress.Insert(i, builder);
                    break;
                }
            }
            if (!findInsertionIndex)
            {
                BuildersInProgress.Add(builder);
            }
        }

        /// <summary>
        /// Walks owned entries in slot order; an idle one is taken when met without changing the
        /// threshold, and a busy one is taken when its TotalTime is below the lowest seen so far.
        /// Returns null when nothing is owned.
        /// </summary>
        public BuilderModelEntry GetBuilderClosestToFinishTime()
        {
            BuilderModelEntry closestBuilder = null;
            float closestTotalTime = Single.MaxValue;
            foreach (var builder in builderEntries.Values)
            {
                if (!builder.IsOwned)
                {
                    continue;
                }

                if (!builder.InProgress)
                {
                    closestBuilder = builder;
                }
                else if (builder.TotalTime < closestTotalTime)
                {
                    closestBuilder = builder;
                    closestTotalTime = builder.TotalTime;
                }
            }

            return closestBuilder;
        }

        private BuilderModelEntry GetBuilderIfInProgress(int slot)
        {
            foreach (var builder in BuildersInProgress)
            {
                if (builder.Slot == slot)
                    return builder;
            }
            return null;
        }

        /// <summary>
        /// Removes only the first match and returns at once, so the list is not modified while
        /// enumeration continues.
        /// </summary>
        private void RemoveBuilderFromInProgress(int slot)
        {
            foreach (var builder in BuildersInProgress)
            {
                if (builder.Slot == slot)
                {
                    BuildersInProgress.Remove(builder);
                    return;
                }
            }
        }

        /// <summary>
        /// True for any idle permanent builder, or an idle temporary builder whose remaining buff
        /// time strictly exceeds sec. Example: one ending 120 seconds from now passes for sec 60
        /// but not for sec 120. Placeholders are not in the map, so they are never checked.
        /// </summary>
        public Boolean CheckBuildersForAvailableTime(Int32 sec)
        {
            foreach (var builder in builderEntries.Values)
            {
                if (builder.IsPermanent && builder.ProducingID == 0)
                {
                    return true;
                }

                if (builder.ProducingID == 0 && !builder.IsPermanent)
                {
                    if (sec < builder.TempBuilderEndTime.Subtract(DateTimeService.Current.UtcNow).TotalSeconds)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts owned entries in BuilderList and keeps the one with the fewest seconds remaining,
        /// the first met winning ties; with nothing owned the results are 0 and null.
        /// </summary>
        public void SetNumBuilders()
        {
            BuilderModelEntry nextAvailableBuilder = null;
            int numBuilders = 0;
            foreach (var builderEntry in BuilderList)
            {
                if (!builderEntry.IsOwned)
                {
                    continue;
                }

                numBuilders++;
                if (nextAvailableBuilder == null)
                    nextAvailableBuilder = builderEntry;
                else
                {
                    if (builderEntry.SecondsRemaining < nextAvailableBuilder.SecondsRemaining)
                        nextAvailableBuilder = builderEntry;
                }
            }
            NumBuilders = numBuilders;
            NextAvailableBuilder = nextAvailableBuilder;
        }

        /// <summary>
        /// Returns the first unowned slot in BuilderList order, which after a rebuild is the first
        /// appended placeholder; with every listed slot owned it logs an error and returns -1.
        /// </summary>
        private int GetBuilderSlotToPurchase()
        {
            foreach (var builder in BuilderList)
            {
                if (!builder.IsOwned)
                    return builder.Slot;
            }
            Log.Error("No Unowned builder found to purchase");
            return -1;
        }

        /// <summary>
        /// Among items that grant a temporary builder in this slot, keeps those held with quantity
        /// above zero and returns the one with the shortest TempItemGainedDuration; null when none
        /// is held.
        /// </summary>
        private ItemModelEntry GetUsableInventoryBuilderItem(int slot)
        {
            ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
            List<GameShared.Item> itemsForGain = itemTable.GetAllItemsForItemGainInTempSlot(ReservedDataID.BuilderTemporary, slot);
            ItemModelEntry builderItemEntryToUse = null;
            foreach (var builderItem in itemsForGain)
            {
                ItemModelEntry builderItemEntry = null;
                if (ItemModel.Current.TryGetItemEntry(builderItem.DID, out builderItemEntry))
                {
                    if (builderItemEntry.Quantity <= 0)
                        continue;
                    
                    if (builderItemEntryToUse == null || builderItemEntry.ItemStaticData.TempItemGainedDuration < builderItemEntryToUse.ItemStaticData.TempItemGainedDuration)
                    {// pick the best (lowest duration) item that you have
                        builderItemEntryToUse = builderItemEntry;
                    }
                }
            }
            return builderItemEntryToUse;
        }
        
        /// <summary>
        /// Uses the best held builder item for the first unowned slot; without one it falls back to
        /// the shop item that slotToItem maps to that slot.
        /// </summary>
        public IPromise<Boolean> PurchaseBuilderDialogDeferred()
        {
            Item builderItemToBuyInTempSlot;
            int slot = GetBuilderSlotToPurchase();
            ItemModelEntry builderItemToUse = GetUsableInventoryBuilderItem(slot);
            if (builderItemToUse != null)
            {
                builderItemToBuyInTempSlot = builderItemToUse.ItemStaticData;
            }
            else
            {
                ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
                builderItemToBuyInTempSlot = itemTable.Get((long)slotToItem[slot]);
            }
            return DialogUtils.ItemUseOrPurchaseDialogDeferred(builderItemToBuyInTempSlot, "BUILDER_UPSELL_DIALOG_HEADER", "BUILDER_UPSELL_BUY_DIALOG", "BUILDER_UPSELL_USE_DIALOG");
        }

        /// <summary>
        /// Same choice as the purchase flow, but for the slot of NextAvailableBuilder, which must
        /// be non-null, meaning at least one builder is owned.
        /// </summary>
        public IPromise<Boolean> RenewBuilderTimeDialogDeferred()
        {
            Item builderItemToBuyInTempSlot;
            int slot = NextAvailableBuilder.Slot;
            ItemModelEntry builderItemToUse = GetUsableInventoryBuilderItem(slot);
            if (builderItemToUse != null)
            {
                builderItemToBuyInTempSlot = builderItemToUse.ItemStaticData;
            }
            else
            {
                ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
                builderItemToBuyInTempSlot = itemTable.Get((long)slotToItem[slot]);
            }
            return DialogUtils.ItemUseOrPurchaseDialogDeferred(builderItemToBuyInTempSlot, "BUILDER_RENEW_UPSELL_DIALOG_HEADER", "BUILDER_UPSELL_RENEW_BUY_DIALOG", "BUILDER_UPSELL_RENEW_USE_DIALOG");
        }

        /// <summary>
        /// The promise resolves true after the chosen builder finishes, false when the dialog is
        /// declined, and fails with the finish error; the builder is chosen only once the player
        /// confirms.
        /// </summary>
        public IPromise<Boolean> FreeFinishDialogDeferred()
        {
            var deferred = new Deferred<bool>();
            string body = LocalizationService.Current.Get("BUILDER_UPSELL_FINISH_DIALOG");
            DialogUtils.ConfirmDialog(body, null, null, LocalizationService.Current.Get("BUILDER_UPSELL_DIALOG_HEADER"), null, null, null,
                delegate()
                {
                    //Finish the closest builder for free.
                    BuilderModelEntry builder = GetBuilderClosestToFinishTime();
                    builder.FinishNowDeferred(true)
                        .Then(() => deferred.Succeed(true))
                        .Catch(e => deferred.Fail(e));
                },
                delegate()
                {
                    deferred.Succeed(false);
                    return;
                },
                PanelType.ConfirmDialog);
            return deferred.Promise;
        }

        /// <summary>
        /// Confirming clears the panel stack and moves to the building of the chosen builder; there
        /// is no decline handler and no result is returned.
        /// </summary>
        public void SpeedupTimerDialog()
        {
            string body = LocalizationService.Current.Get("BUILDER_UPSELL_FINISH_DIALOG");
            DialogUtils.ConfirmDialog(body, null, null, LocalizationService.Current.Get("BUILDER_UPSELL_DIALOG_HEADER"), null, null, null,
                delegate()
                {
                    PanelViewService.Current.PanelViewStack.ClearPanels();
                    BuilderModelEntry builder = GetBuilderClosestToFinishTime();
                    BuildingModel.Current.GoToBuildingModelEntry(builder.ModelEntry, true);
                },
                null,
                PanelType.ConfirmDialog);
        }
    }
}
