/*
 * Presents one piece of equipment to the client UI as a change-notifying view model. The
 * constructor looks up the item, property-modder and power rows in static data tables by the
 * equipment data ID. It precomputes per-level property amounts, their display strings and power;
 * later changes to Level do not recompute them. Equip and unequip requests go through the crafting
 * service, and on success the whole inventory cache is refreshed on the Unity task scheduler. Two
 * lazily built commands send UI actions to the upgrade panel and to EquipmentModel focus.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    /// <summary>
    /// Properties and FormattedPropertyValues are parallel lists: index i of each describes the
    /// same modder entry, filled together in the constructor.
    /// </summary>
    public class EquipmentModelEntry : NotificationObject
    {
        /// <summary>
        /// Empty means not yet resolved; LocalizedName fills it on demand.
        /// </summary>
        private string localizedName = string.Empty;

        private long quantity;
        private int level;
        private long power;
        private long id;
        private DataID equipmentDID;
        private Item equipmentStaticData;
        private bool equipped;

        private List<PropertyAmount> properties = new List<PropertyAmount>();
        private List<string> formattedPropertyValues = new List<string>();
        private ICommand openUpgradeCommand;

        private bool isCurrentSelection = false;
        private bool canUpgrade;
        private ICommand selectEquipmentCommand;

        /// <summary>
        /// Assignment order matters: EquipmentStaticData must be set before UpdateLocalizedName
        /// reads its Name, and Level must be set before the property and power lookups use Level -
        /// 1.
        /// </summary>
        public EquipmentModelEntry(DataID did, int lvl, long itemID)
        {
            EquipmentDID = did;
            Level = lvl;
            ID = itemID;
            EquipmentStaticData = StaticDataProvider.Get<ItemTable>().Get((long)EquipmentDID);
            UpdateLocalizedName();

            PropertyModder modder = StaticDataProvider.Get<PropertyModderTable>().Get((long)EquipmentDID);

            FormattedPropertyValues.Clear();
            for (int i = 0; i < modder.PropMods.Count; ++i)
            {
                PropertyAmount amount = new PropertyAmount();
                // Static tables use zero-based level indexes, so Level 1 reads index 0 and Level 3
                // reads index 2.
                amount.SetToLevelAmount(modder.PropMods[i], Level - 1);
                Properties.Add(amount);

                bool isAPercentValue = amount.PropertyStaticData.Percentage;
                // Percent properties use the percent format, which multiplies by 100, so 0.125
                // becomes "12.5%". Other values keep up to three decimals, so 3 becomes "3" and
                // 1.23456 becomes "1.235".
                string formattedPropertyValue = isAPercentValue ? amount.Amount.ToString("0.0##%") : amount.Amount.ToString("0.###");
                FormattedPropertyValues.Add(formattedPropertyValue);
            }

            // Power is computed once here; a later change to Level leaves Power as it was.
            UpdatePower();
        }

        public string LocalizedName
        {
            get
            {
                // If the localized text is itself empty, the lookup repeats on every read.
                if (localizedName == string.Empty)
                {
                    UpdateLocalizedName();
                }

                return localizedName;
            }
        }

        void UpdateLocalizedName()
        {
            localizedName = LocalizationService.Current.Get(EquipmentStaticData.Name);
        }

        public void Reset()
        {
            Quantity = 0;
        }

        public long Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value); }
        }

        public int Level
        {
            get { return level; }
            // FormattedNameAndQuality depends on both Level and EquipmentStaticData, so each of
            // those setters raises its notification, but only when SetProperty reports an actual
            // change.
            set { if(SetProperty(ref level, value)) RaisePropertyChanged("FormattedNameAndQuality"); }
        }

        public long Power
        {
            get { return power; }
            set { SetProperty(ref power, value); }
        }

        public long ID
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        public DataID EquipmentDID
        {
            get { return equipmentDID; }
            set { SetProperty(ref equipmentDID, value); }
        }

        public Item EquipmentStaticData
        {
            get { return equipmentStaticData; }
            set { if(SetProperty(ref equipmentStaticData, value)) RaisePropertyChanged("FormattedNameAndQuality"); }
        }

        public List<PropertyAmount> Properties
        {
            get { return properties; }
            set { SetProperty(ref properties, value); }
        }

        public bool Equipped
        {
            get { return equipped; }
            set { SetProperty(ref equipped, value); }
        }

        public string FormattedNameAndQuality
        {
            // No backing field: the text is rebuilt through ItemModel.Current on every read from
            // the current name and Level.
            get { return ItemModel.Current.FormattedNameAndQuality(EquipmentStaticData.Name, Level); }
        }

        void UpdatePower()
        {
            PowerTable powerStaticTable = StaticDataProvider.Get<PowerTable>();
            PowerTableEntry powerTableEntry = powerStaticTable.Get((long)EquipmentDID);
            ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
            // The power table row names a progression, and that progression's value at the
            // zero-based level index becomes Power, e.g. index 2 for Level 3.
            var powerProgression = progressionTable.Get<long>(powerTableEntry.PowerProgression);
            Power = powerProgression.GetValue(Level - 1);
        }

        /// <summary>
        /// Resolves the numeric slot from the item's slot data ID. It marks that slot's paper doll
        /// entry to show a notification before the request is sent, then asks the crafting service
        /// to equip this entry's ID into the slot.
        /// </summary>
        public IPromise EquipDeferred()
        {
            var craftingService = ServiceProvider.Current.GetRequiredService<CraftingServiceClient.CraftingService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            EquipmentSlotTable slotDefinitionTable = StaticDataProvider.Get<EquipmentSlotTable>();
            int slot = slotDefinitionTable.Get((long)EquipmentStaticData.EquipmentSlot).SlotNumber;

            var paperDollModel = ServiceProvider.Current.GetRequiredService<PaperDollModel>();
            var paperDollModelEntry = paperDollModel.GetOrCreatePaperDollModelEntryBySlotDID(EquipmentStaticData.EquipmentSlot);
            paperDollModelEntry.showNotification = true;

            // The success callback runs through the Unity scheduler and applies the response to
            // the inventory cache as a full update. Failures are logged with item name and slot,
            // then passed to CommonErrorHandler. The chained promise is returned, so callers see
            // the outcome.
            return craftingService.EquipDeferred(slot, ID).Then(scheduler, (inventoryResponse) =>
            {
                InventoryCache cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse, InventoryUpdateType.Full);
            }).Catch((exc) =>
            {
                LogManager.GetLogger<EquipmentModelEntry>().Error("Unable to equip [{0}] into slot [{1}]!\n{2}", EquipmentStaticData.Name, slot, exc);
                CommonErrorHandler.Handle(exc);
            });
        }

        /// <summary>
        /// Same flow as EquipDeferred, but the request names only the slot, not this entry's ID,
        /// and the failure log omits the item name.
        /// </summary>
        public IPromise UnequipDeferred()
        {
            var craftingService = ServiceProvider.Current.GetRequiredService<CraftingServiceClient.CraftingService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            EquipmentSlotTable slotDefinitionTable = StaticDataProvider.Get<EquipmentSlotTable>();
            int slot = slotDefinitionTable.Get((long)EquipmentStaticData.EquipmentSlot).SlotNumber;

            var paperDollModel = ServiceProvider.Current.GetRequiredService<PaperDollModel>();
            var paperDollModelEntry = paperDollModel.GetOrCreatePaperDollModelEntryBySlotDID(EquipmentStaticData.EquipmentSlot);
            paperDollModelEntry.showNotification = true;

            return craftingService.UnEquipDeferred(slot).Then(scheduler, (inventoryResponse) =>
            {
                InventoryCache cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                cache.UpdateInventory(inventoryResponse, InventoryUpdateType.Full);
            }).Catch((exc) =>
            {
                LogManager.GetLogger<EquipmentModelEntry>().Error("Unable to unequip slot [{0}]! \n{1}", slot, exc);
                CommonErrorHandler.Handle(exc);
            });
        }

        /// <summary>
        /// Built on first access and then reused, so every binding gets the same command instance.
        /// </summary>
        public ICommand OpenUpgradeCommand
        {
            get
            {
                if (openUpgradeCommand == null)
                {
                    openUpgradeCommand = new RelayCommand((arg) =>
                                                          {
                                                              OpenUpgrade();
                                                          });
                }
                return openUpgradeCommand;
            }
        }

        private void OpenUpgrade()
        {
            // Equipped items are not opened for upgrade; an informational dialog is shown instead
            // of the panel.
            if (Equipped)
            {
				DialogUtils.CreateCookie(LocalizationService.Current.Get("EQUIPMENT_FORGE_UPGRADE_TITLE"), LocalizationService.Current.Get("EQUIPMENT_FORGE_UPGRADE_ERROR_EQUIPPED"), DialogUtils.CookieType.MED, "icon_forge.png");
            }
            else
            {
                // The upgrade panel receives this entry itself as its model init argument.
                var panelOptions = new PanelOptions { panelType = PanelType.ForgeEquipmentUpgradePanel, ModelInitArg = this };
                ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
            }
        }

        public override string ToString()
        {
            return LocalizedName;
        }

        public bool IsCurrentSelection
        {
            get { return isCurrentSelection; }
            set { SetProperty(ref isCurrentSelection, value); }
        }

        public bool CanUpgrade
        {
            get { return canUpgrade; }
            set { SetProperty(ref canUpgrade, value); }
        }

        public ICommand SelectEquipmentCommand
        {
            get
            {
                if (selectEquipmentCommand == null)
                {
                    selectEquipmentCommand = new RelayCommand((arg) => { SelectEquipment(); });
                }
                return selectEquipmentCommand;
            }
        }

        private void SelectEquipment()
        {
            // Focus is tracked by EquipmentModel; this method does not set IsCurrentSelection
            // itself.
            ServiceProvider.Current.GetRequiredService<EquipmentModel>().SetFocus(this);
        }

        public List<string> FormattedPropertyValues
        {
            get { return formattedPropertyValues; }
            set { SetProperty(ref formattedPropertyValues, value); }
        }
    }
}
