/*
 * Drives the HUD tile for one troop-producing building, chosen by TrainType. Start maps the type
 * to a building data ID, subscribes to fixed-building bag updates and fetches the building entry.
 * UpdateActivityState derives Hidden, InProgress, IsIdle and Text from the entry and
 * TrainingModel, and the CanCollect and TrainingModel setters run it again. A click claims troops
 * when collectable, and otherwise moves to the building and opens upgrade acceleration, training
 * acceleration or the training panel.
 */
using GameClient;
using GameShared;
using Turbine;

public class HUDTimerEntry_Training : HUDTimerEntry
{
	public enum TrainingType
	{
		Infantry,
		Archery,
		Cavalry,
		Siege,
		Traps,
	}
	
	/// <summary>
	/// Selects both the building looked up in Start and the inactive text key in
	/// UpdateActivityState.
	/// </summary>
	public TrainingType TrainType;

	private DataID buildingDataID;
    private BuildingModelEntry bldgEntry;
    private bool canCollect;
    private BuildingTrainingModel trainingModel;

    public BuildingModelEntry BldgEntry
    {
        get { return this.bldgEntry; }
        set { this.SetProperty(ref this.bldgEntry, value); }
    }

    public bool CanCollect
    {
        get { return this.canCollect; }
        set
        {
            this.SetProperty(ref this.canCollect, value);
            // The state is derived on every assignment, even when the value is unchanged.
            this.UpdateActivityState();
        }
    }
    
    public BuildingTrainingModel TrainingModel
    {
        get { return this.trainingModel; }
        set
        {
            this.SetProperty(ref this.trainingModel, value);
            this.UpdateActivityState();
        }
    }
    
	private void Start()
	{
		// Each of the five members maps to exactly one building data ID.
		switch (this.TrainType)
		{
		case TrainingType.Infantry:
			this.buildingDataID = ReservedDataID.Barracks;
			break;
		case TrainingType.Archery:
			this.buildingDataID = ReservedDataID.ArcheryRange;
			break;
		case TrainingType.Cavalry:
			this.buildingDataID = ReservedDataID.Stable;
			break;
		case TrainingType.Siege:
			this.buildingDataID = ReservedDataID.Workshop;
			break;
		case TrainingType.Traps:
			this.buildingDataID = ReservedDataID.TrapMaker;
			break;
		}
		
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
	
	private void InventoryCache_InventoryUpdate(object sender, InventoryUpdatedEventArgs args)
    {
        // Only fixed-building bag updates matter to this tile.
        if (args.BagType != ReservedDataID.BuildingBagFixed)
        {
            return;
        }

       this.UpdateBuildingModel();
    }

	public override void UpdateActivityState()
	{
		this.Hidden = this.BldgEntry == null || this.BldgEntry.Level <= 0;
        // For example, with 5 units training and CanCollect false the tile is in progress. Once
        // CanCollect is true, InProgress becomes false and the tile turns idle.
        this.InProgress = this.TrainingModel != null && this.TrainingModel.NumberTraining > 0 && !this.CanCollect;

		if (this.Hidden)
		{
			this.IsIdle = false;
		}
		else if (this.BldgEntry.IsUpgrading)
		{
			this.Text = LocalizationService.Current.Get("HUDTIMER_UPGRADING");
			this.IsIdle = false;
		}
		else if (this.TrainingModel != null && this.TrainingModel.NumberTraining > 0)
		{
			this.Text = LocalizationService.Current.Get(this.TrainingModel.UnitTraining.FriendlyName);
			// While units are training, the tile is idle exactly when they can be collected.
			this.IsIdle = this.CanCollect;
		}
		else
		{
			this.IsIdle = true;
			switch (this.TrainType)
			{
			case TrainingType.Infantry:
				this.Text = LocalizationService.Current.Get("BARRACKS_INACTIVE");
				break;
			case TrainingType.Archery:
				this.Text = LocalizationService.Current.Get("RANGE_INACTIVE");
				break;
			case TrainingType.Cavalry:
				this.Text = LocalizationService.Current.Get("STABLE_INACTIVE");
				break;
			case TrainingType.Siege:
				this.Text = LocalizationService.Current.Get("WORKSHOP_INACTIVE");
				break;
			case TrainingType.Traps:
				this.Text = LocalizationService.Current.Get("TRAPMAKER_INACTIVE");
				break;
			}
		}
	}
	
	public override void PerformHUDTimerAction()
	{
        // Claiming returns at once, skipping the move to the building and any panel.
        if (this.TrainingModel != null && this.CanCollect)
        {
			TrainingModel.ClaimTroop();
            return;
        }

		BuildingModel.Current.GoToBuilding(this.buildingDataID, false);
		
		//check if upgrading
		if (this.BldgEntry.IsUpgrading)
		{
			// if upgrading show acceleration popup
			var opts = new PanelOptions();
			opts.panelType = PanelType.AccelerationBuilding;
            opts.DataContext = new BuildingAccelerationModel();
            opts.ModelInitArg = this.BldgEntry;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
		else if (this.InProgress)
		{
			var opts = new PanelOptions();
			opts.panelType = PanelType.AccelerationTraining;
            // Trap units get a trap-specific acceleration model, and all other classes get the
            // general one.
            if (this.TrainingModel.UnitTraining.CombatClass == GameShared.Combat.CombatClass.Trap)
            {
                opts.DataContext = new TrapTrainingAccelerationModel();
            }
            else
            {
                opts.DataContext = new TrainingAccelerationModel();
            }
            opts.ModelInitArg = this.TrainingModel;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
		// Chained to the branches above, so with the countdown at 0 the training panel is pushed
		// only when no upgrade or acceleration panel was.
		else if (this.secondsRemaining <= 0)
		{
			
			// open train panel
			var opts = new PanelOptions();
			opts.panelType = PanelType.TroopTraining;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
	}
	
	public override bool IsRecommendedForHighlight()
	{
		var armyModel = ServiceProvider.Current.GetRequiredService<ArmyModel>();
		// The highlight applies only while no troops are wounded, which is the opposite condition
		// to the healing tile.
		return armyModel.WoundedCount == 0;
	}
	
	private void UpdateBuildingModel()
    {
      	// The entry is fetched only until a built one (level above 0) is held, and then reused.
      	if (this.BldgEntry == null || this.BldgEntry.Level <= 0)
        {
            this.BldgEntry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(this.buildingDataID);
        }
        this.UpdateActivityState();
    }
	
	protected override void RefreshTimers()
	{
		base.RefreshTimers();

		if (this.TrainingModel != null)
		{
			// Assigned through the property so the base class sees countdown changes.
			this.SecondsRemaining = this.TrainingModel.SecondsRemaining;
			this.StartTimeUtc = this.TrainingModel.StartTimeUtc;
			this.FinishTimeUtc = this.TrainingModel.FinishTimeUtc;
		}
	}
}
