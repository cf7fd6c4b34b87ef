/*
 * Drives the HUD tile for medic tents. It tracks whether the wounded bag has any items and whether
 * every tent is upgrading, and attaches to the healing model of the first tent. The tile shows
 * while wounded troops wait or healing runs. A click opens the healing acceleration panel during
 * healing, and otherwise the troop heal panel. Bag updates, model changes and countdown changes
 * all feed into UpdateActivityState.
 */
using GameShared;
using Turbine;
using Turbine.Collections;
using GameClient;

public class HUDTimerEntry_Healing : HUDTimerEntry
{
	private bool haveWoundedTroops = false;
    private bool allTentsUpgrading = false;
    private BuildingHealingModel model;
    private NotifyList<BuildingModelEntry> tentEntries = new NotifyList<BuildingModelEntry>();

    public override int SecondsRemaining
    {
        get { return this.secondsRemaining; }
        set {
            // A changed countdown, such as one from RefreshTimers, derives the state again, so the
            // text keeps up with the model's IsHealing as the timer runs.
            if (this.SetProperty(ref this.secondsRemaining, value)) { this.UpdateActivityState();  }
        }
    }

    public BuildingHealingModel Model
    {
        get { return this.model; }
        // Unlike SecondsRemaining, this setter derives the state even when the same model is
        // assigned.
        set { this.SetProperty(ref this.model, value); this.UpdateActivityState(); }
    }
    
	private void Start()
	{
        ServiceProvider.Current
            .GetRequiredService<InventoryCache>()
            .InventoryUpdated += InventoryCache_InventoryUpdate;

        // Tents are read before wounded troops. On the first pass haveWoundedTroops is still
        // false, so the tile can be hidden briefly.
        this.UpdateMedicTent();
		this.UpdateWoundedTroops();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
        ServiceProvider.Current
            .GetRequiredService<InventoryCache>()
            .InventoryUpdated -= InventoryCache_InventoryUpdate;
	}
	
	private void InventoryCache_InventoryUpdate(object sender, InventoryUpdatedEventArgs args)
    {
        if (args.BagType != ReservedDataID.WoundedBag && args.BagType != ReservedDataID.BuildingBagExternal)
        {
            return;
        }

        if (args.BagType == ReservedDataID.WoundedBag)
        {
            this.UpdateWoundedTroops();
        }
        else
        {
            this.UpdateMedicTent();
        }
    }
	
	private void UpdateWoundedTroops()
	{
		InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		// Only whether the bag is empty matters, not how many troops it holds.
		this.haveWoundedTroops = inventoryCache.GetItems(ReservedDataID.WoundedBag).Count > 0;

		this.UpdateActivityState();
	}
	
	private void UpdateMedicTent()
	{
		this.tentEntries = ServiceProvider.Current.GetRequiredService <BuildingModel>().GetBuildingEntriesForDID(ReservedDataID.MedicTent);

        // With no tents the Model is cleared, which re-derives the state and hides the tile.
        if (this.tentEntries.Count == 0)
        {
            this.Model = null;
            return;
        }

		//The HUD should be attached to the info for tent #0
		this.Model = this.tentEntries[0].HealingModel;

		// This flag becomes false as soon as one tent is not upgrading. For example, with two
		// tents and one upgrading, the tile can still show.
		this.allTentsUpgrading = true;
		foreach (var tent in this.tentEntries)
		{
			if (!tent.IsUpgrading)
			{
				this.allTentsUpgrading = false;
				break;
			}
		}

		this.UpdateActivityState();
	}
	
	public override void UpdateActivityState()
	{
		// Hidden when there is no model or tent, when the first tent's level is 0 or below, when
		// there is nothing to heal (no wounded troops and no healing), or when all tents are
		// upgrading.
		this.Hidden = this.Model == null || this.tentEntries == null || this.tentEntries.Count == 0 || this.tentEntries[0].Level <= 0 || (!this.haveWoundedTroops && !this.Model.IsHealing) || this.allTentsUpgrading;

		if (this.Hidden)
		{
			this.IsIdle = false;
		}
		else if (this.Model.IsHealing)
		{
			this.Text = LocalizationService.Current.Get("HEALINGTENT_HEALING");
			this.IsIdle = false;
		}
		else
		{
			this.Text = LocalizationService.Current.Get("HEALINGTENT_WOUNDEDTROOPS");
			this.IsIdle = true;
		}
	}
	
	public override void PerformHUDTimerAction()
	{
		BuildingModel.Current.GoToBuilding(ReservedDataID.MedicTent, false);
		
		var opts = new PanelOptions();
		// The model is dereferenced directly here, and the branch follows its IsHealing flag.
		if (this.Model.IsHealing)
		{
			opts.panelType = PanelType.AccelerationHealing;
            opts.DataContext = new HealingAccelerationModel();
            opts.ModelInitArg = this.model;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
		else
		{
			opts.panelType = PanelType.TroopHeal;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
	}
	
	public override bool IsRecommendedForHighlight()
	{
		ArmyModel armyModel = ServiceProvider.Current.GetRequiredService<ArmyModel>();
		// The highlight reads the army model's wounded count, not the bag flag this tile uses for
		// visibility.
		return armyModel.WoundedCount > 0;
	}

    protected override void RefreshTimers()
    {
        base.RefreshTimers();

		if (this.Model != null)
		{
			// Assigning through the property rather than the field triggers the state refresh in
			// the overridden setter.
			this.SecondsRemaining = (int)this.Model.SecondsRemaining;
			this.StartTimeUtc = this.Model.StartTimeUtc;
			this.FinishTimeUtc = this.Model.FinishTimeUtc;
		}
    }
}
