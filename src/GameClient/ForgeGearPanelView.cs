/*
 * Panel view that lists the player's equipment from the equipment bag and the paper doll, sorted,
 * with a detail pane placed in the grid under the focused item's row. UpdateEquipmentCache
 * rebuilds everything: it clears focus and caches, builds entries from both inventories, sorts,
 * refreshes the grid and repositions the pane. It runs when the component is enabled and after
 * each equip or unequip. Entries are keyed by inventory id, so an item appears only once per
 * rebuild.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.ComponentModel;
using UnityEngine;
using GameShared;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public class ForgeGearPanelView : PanelView
    {
        private EquipmentModelEntry focusItem;
        /// <summary>
        /// Keyed by inventory item id and emptied at the start of every rebuild.
        /// </summary>
        private Dictionary<long, EquipmentModelEntry> equipmentEntries = new Dictionary<long, EquipmentModelEntry>();

        public RowListView itemListView;
        public PanelView itemDetailView;

        /// <summary>
        /// Display order for the grid. Entries are appended alongside equipmentEntries and then
        /// sorted in place.
        /// </summary>
        private List<EquipmentModelEntry> sortedEquipmentList = new List<EquipmentModelEntry>();

        public ForgeGearPanelView()
        {

        }

        public List<EquipmentModelEntry> SortedEquipmentList
        {
            get { return sortedEquipmentList; }
            set { SetProperty(ref sortedEquipmentList, value); }
        }

        public EquipmentModelEntry FocusItem
        {
            get { return focusItem; }
            set
            {
                SetProperty(ref focusItem, value);
                // Each focus change repositions or hides the detail pane.
                RefreshSelection();
            }
        }

        /// <summary>
        /// Unity calls OnEnable each time the component becomes active, so the list is rebuilt
        /// whenever the panel is shown.
        /// </summary>
        private void OnEnable()
        {
            UpdateEquipmentCache();
        }

        public void RefreshSelection()
        {
            var focusIndex = -1;
            if (null != FocusItem)
            {
                FocusItem.IsCurrentSelection = true;
                focusIndex = SortedEquipmentList.IndexOf(FocusItem);
                // With 4 items per row, index 6 gives row 1, so the pane goes to sibling index 2.
                // An item missing from the list gives index -1, and integer division turns that
                // into row 0.
                var row = focusIndex / itemListView.ItemsPerRow;
                itemDetailView.transform.SetSiblingIndex(row + 1);

                // Refresh the pane so it can recalcuate its size to fit within the grid
                itemDetailView.gameObject.SetActive(false);
                itemDetailView.gameObject.SetActive(true);
            }
            else
            {
                // With no focus, the pane is hidden and left where it was.
                itemDetailView.gameObject.SetActive(false);
            }
        }

        private void SortEquipmentList()
        {
            // Order is required castle level descending, then slot number ascending, then
            // localized name ascending, then level descending. For example, castle levels 5 and 3
            // put the 5 first. With the same castle level and slot, "Axe" comes before "Bow". With
            // the same name, level 4 comes before level 2.
            SortedEquipmentList.Sort(delegate (EquipmentModelEntry p1, EquipmentModelEntry p2)
            {
                var castleLevelP1 = (int)p1.EquipmentStaticData.RequiredCastleLevel;
                var castleLevel = (int)p2.EquipmentStaticData.RequiredCastleLevel;
                if (castleLevelP1 == castleLevel)
                {
                    var slotNumberP1 = StaticDataProvider.Get<EquipmentSlotTable>().Get(p1.EquipmentStaticData.EquipmentSlot).SlotNumber;
                    var slotNumber = StaticDataProvider.Get<EquipmentSlotTable>().Get(p2.EquipmentStaticData.EquipmentSlot).SlotNumber;
                    if (slotNumberP1 == slotNumber)
                    {
                        var nameP1 = p1.LocalizedName;
                        var name = p2.LocalizedName;
                        if (nameP1 == name)
                        {
                            // The operands are swapped here, so the higher level comes first.
                            return p2.Level.CompareTo(p1.Level);
                        }

                        // Sort by name
                        return nameP1.CompareTo(name);
                    }

                    // Sort by slot
                    return slotNumberP1.CompareTo(slotNumber);
                }

                // Show highest caliber first
                return castleLevel.CompareTo(castleLevelP1);
            });

            // The grid is refreshed after sorting so it shows the new order.
            itemListView.Refresh();
        }

        private ICommand equipCommand;
        public ICommand EquipCommand
        {
            get
            {
                if (null == equipCommand)
                {
                    equipCommand = new RelayCommand((object arg) =>
                    {
                        EquipItem();
                    });
                }
                return equipCommand;
            }
        }

        private ICommand unequipCommand;
        public ICommand UnequipCommand
        {
            get
            {
                if (null == unequipCommand)
                {
                    unequipCommand = new RelayCommand((object arg) =>
                    {
                        UnequipItem();
                    });
                }
                return unequipCommand;
            }
        }

        private void EquipItem()
        {
            // The same level gate as the slot entry: refuse when the required level is above the
            // displayed level.
            if (null != FocusItem.EquipmentStaticData.RequiredLordLevel
                && FocusItem.EquipmentStaticData.RequiredLordLevel > ServiceProvider.Current.GetRequiredService<ExperienceModel>().DisplayXP.Level)
            {
                // While the notification queue is running, the refusal is dropped silently.
                if (PanelViewService.Current.NotificationQueue.IsQueueRunning)
                {
                    return;
                }
                else
                {
                    DialogUtils.CreateCookie(LocalizationService.Current.Get("EQUIPMENT_EQUIP_FAIL", true), LocalizationService.Current.Get("EQUIPMENT_EQUIP_FAIL_REASON", true), DialogUtils.CookieType.MED);
                    return;
                }
            }

            FocusItem.EquipDeferred()
                .Then(() =>
                {
                    // A full rebuild after equipping moves the item from the bag entries to the
                    // equipped entries.
                    UpdateEquipmentCache();
                });
        }

        private void UnequipItem()
        {
            FocusItem.UnequipDeferred()
                .Then(() =>
                {
                    // After the unequip, the paper-doll entry for the item's slot is fetched, or
                    // created, and its equipped reference is cleared before the rebuild.
                    var paperDollModelEntry = ServiceProvider.Current.GetRequiredService<PaperDollModel>()
                        .GetOrCreatePaperDollModelEntryBySlotDID(FocusItem.EquipmentStaticData.EquipmentSlot);

                    paperDollModelEntry.EquipModel = null;
                    UpdateEquipmentCache();
                });
        }

        public EquipmentModelEntry GetOrCreateEquipmentEntry(InventoryItem item, bool equipped)
        {
            EquipmentModelEntry equipmentEntry;
            // The first time an id is seen, a new entry is created and appended to the sorted
            // list. Later calls reuse that entry.
            if (!equipmentEntries.TryGetValue(item.id, out equipmentEntry))
            {
                DataID itemDID = ServiceProvider.Current.GetRequiredService<DataIDService>().GetDataIDByID(item.item_def);
                equipmentEntry = new EquipmentModelEntry(itemDID, item.level, item.id);
                equipmentEntries[item.id] = equipmentEntry;
                SortedEquipmentList.Add(equipmentEntry);
            }

            // Update quantity regardless, it may have changed
            equipmentEntry.Quantity = item.quantity;
            // Because the bag is read before the paper doll, an id found in both inventories ends
            // up marked as equipped.
            equipmentEntry.Equipped = equipped;
            return equipmentEntry;
        }

        private void UpdateEquipmentCache()
        {
            // Clears the equipment model's focus before the caches are rebuilt.
            ServiceProvider.Current.GetRequiredService<EquipmentModel>().ClearFocus();
            equipmentEntries.Clear();
            SortedEquipmentList.Clear();

            // Bag items are added as unequipped, then paper-doll items as equipped.
            UpdateEntries(ServiceProvider.Current.GetRequiredService<InventoryCache>().GetItems((long)ReservedDataID.EquipmentBag), false);
            UpdateEntries(ServiceProvider.Current.GetRequiredService<InventoryCache>().GetItems((long)ReservedDataID.PaperDoll), true);

            SortEquipmentList();
            // Runs after sorting, because the pane's position depends on the focused item's index.
            RefreshSelection();
        }

        private void UpdateEntries(IList<InventoryItem> items, bool equipped)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                InventoryItem item = items[i];
                // Deleted inventory items are skipped and get no entry.
                if (!item.is_deleted)
                {
                    GetOrCreateEquipmentEntry(item, equipped);
                }
            }
        }
    }
}
