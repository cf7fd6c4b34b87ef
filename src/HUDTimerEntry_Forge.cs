/*
 * Drives the HUD timer tile for the forge. It follows updates to the crafting, equipment and
 * fixed-building bags, takes the first crafting-bag item as the craft in progress, and derives the
 * tile's hidden, idle, collectable and text state from the forge's building entry and crafting
 * model. Start subscribes to the inventory cache and seeds state through UpdateBuildingModel,
 * which looks up the building entry and then reads the crafting bag. OnDestroy unsubscribes. A
 * click opens upgrade acceleration, claims a finished craft or opens the forge panel, and
 * RefreshTimers copies the countdown from the crafting model.
 */
using GameClient;
using GameShared;
using Turbine;
using UnityEngine;

public class HUDTimerEntry_Forge : HUDTimerEntry
{
    private InventoryItem inventoryItemInProgress;
    private Item itemInProgress;
    private BuildingCraftingModel craftingModel;
    private BuildingModelEntry bldgEntry;
    private bool canCollect;

    public InventoryItem InventoryItemInProgress
    {
        get { return this.inventoryItemInProgress; }
        set
        {
            // The lookups below run only when SetProperty reports a change, so assigning the same
            // item again leaves the crafting model untouched.
            if (this.SetProperty(ref this.inventoryItemInProgress, value))
            {
                ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

                if (this.inventoryItemInProgress != null)
                {
                    // The inventory item's item_def is turned into a data ID and then into its
                    // static item definition.
                    this.ItemInProgress = itemTable.Get(DataIDService.Current.GetDataIDByID(this.InventoryItemInProgress.item_def));
                }
                else
                {
                    this.ItemInProgress = null;
                }                
                // The crafting model is re-read from the highest-level forge entry. Its setter
                // derives the state as well, so this runs ahead of the explicit call below.
                this.CraftingModel = BuildingModel.Current.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding).CraftingModel;

                this.UpdateActivityState();
            }
        }
    }
    
    public Item ItemInProgress
    {
        get { return this.itemInProgress; }
        set
        {
            this.SetProperty(ref this.itemInProgress, value);
        }
    }
    
    public BuildingCraftingModel CraftingModel
    {
        get { return this.craftingModel; }
        set
        {
            // UpdateActivityState runs whether or not the model actually changed.
            this.SetProperty(ref this.craftingModel, value);
            this.UpdateActivityState();
        }
    }
    
    public BuildingModelEntry BldgEntry
    {
        get { return this.bldgEntry; }
        set { this.SetProperty(ref this.bldgEntry, value); }
    }
    
    public bool CanCollect
    {
        get { return this.canCollect; }
        set { this.SetProperty(ref this.canCollect, value); }
    }
    
    private void Start()
    {
        ServiceProvider.Current
            .GetRequiredService<InventoryCache>()
            .InventoryUpdated += InventoryCache_InventoryUpdate;

        this.UpdateBuildingModel();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ServiceProvider.Current
            .GetRequiredService<InventoryCache>()
            .InventoryUpdated -= InventoryCache_InventoryUpdate;
    }
    
    private void HandleInventoryUpdate()
    {
        InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
        // Only the first item in the crafting bag is used, and any further items are ignored.
        var InventoryItemInProgress = inventoryCache.GetItems(ReservedDataID.CraftingBag);

        if (InventoryItemInProgress.Count > 0)
        {
            this.InventoryItemInProgress = InventoryItemInProgress[0];
        }
        else
        {
            this.InventoryItemInProgress = null;
        }

        // The property setter refreshes only on a change. This call covers an unchanged item, for
        // example a crafting bag that stays empty.
        this.UpdateActivityState();
    }
    
    private void InventoryCache_InventoryUpdate(object sender, InventoryUpdatedEventArgs args)
    {
        // Crafting and equipment bag updates re-read the craft. A fixed-building bag update
        // re-fetches the forge only while no built forge (level above 0) is held, and is ignored
        // after that.
        if (args.BagType != ReservedDataID.CraftingBag && args.BagType != ReservedDataID.BuildingBagFixed && args.BagType != ReservedDataID.EquipmentBag)
        {
            return;
        }
        else if (args.BagType == ReservedDataID.CraftingBag || args.BagType == ReservedDataID.EquipmentBag)
        {
            this.HandleInventoryUpdate();
        }
        else if (this.BldgEntry == null || this.BldgEntry.Level <= 0)
        {
            this.UpdateBuildingModel();
        }
    }
    
    public override void UpdateActivityState()
    {
        // The tile stays hidden until a forge with a level above 0 is known. CanCollect is cleared
        // on every pass and set again only in the collect branch.
        this.Hidden = (this.BldgEntry == null || this.BldgEntry.Level <= 0);
        this.CanCollect = false;

        if (this.Hidden)
        {
            this.IsIdle = false;
        }
        else if (this.BldgEntry.IsUpgrading)
        {
            this.Text = LocalizationService.Current.Get("HUDTIMER_UPGRADING");
            this.IsIdle = false;
        }
        else if (this.ItemInProgress == null)
        {
            this.Text = LocalizationService.Current.Get("SMITH_INACTIVE");
            this.IsIdle = true;
        }
        else if (this.CraftingModel.CanCollect || this.CraftingModel.SecondsRemaining <= 0)
        {
            // This branch also runs when the countdown is at 0 or below while the model's own
            // CanCollect is false, for example at SecondsRemaining 0.
            this.Text = ItemModel.Current.FormattedNameAndQuality(this.ItemInProgress.Name, this.inventoryItemInProgress.level);
            this.IsIdle = true;
            this.CanCollect = true;
        }
        else
        {
            this.Text = LocalizationService.Current.Get(this.ItemInProgress.Name);
            this.IsIdle = false;
        }
    }
    
    public override void PerformHUDTimerAction()
    {
        // Every branch starts by moving to the forge.
        BuildingModel.Current.GoToBuilding(ReservedDataID.ForgeBuilding, false);

        if (this.BldgEntry.IsUpgrading)
        {
            PanelOptions opts = new PanelOptions();
            opts.panelType = PanelType.AccelerationBuilding;
            opts.DataContext = new BuildingAccelerationModel();
            opts.ModelInitArg = this.BldgEntry;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
            return;
        }
        else if (this.InventoryItemInProgress != null && this.CraftingModel.CanCollect)
        {
            // Claiming needs the model's CanCollect. A countdown of 0 alone, which the tile shows
            // as collectable, falls through to the forge panel.
            this.CraftingModel.ClaimCraft();
            // Clearing the item locally re-reads the crafting model through the setter and derives
            // the state before any inventory event arrives.
            this.InventoryItemInProgress = null;
        }
        else
        {
            var opts = new PanelOptions();
            opts.panelType = PanelType.ForgePanel;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
        }

        this.UpdateActivityState();
    }
    
    private void UpdateBuildingModel()
    {
        // The entry is fetched only while none is held or its level is 0 or below. After that it
        // is reused, but the crafting bag is still re-read.
        if (this.BldgEntry == null || this.BldgEntry.Level <= 0)
        {
            this.BldgEntry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding);
        }

        this.HandleInventoryUpdate();
    }

    protected override void RefreshTimers()
    {
        base.RefreshTimers();
        
        // CraftingModel is assigned only when InventoryItemInProgress changes, so it can still be
        // null here.
        if (this.CraftingModel != null)
        {
            this.SecondsRemaining = this.CraftingModel.SecondsRemaining;
            this.StartTimeUtc = this.CraftingModel.StartTimeUtc;
            this.FinishTimeUtc = this.CraftingModel.FinishTimeUtc;
        }
    }
}
