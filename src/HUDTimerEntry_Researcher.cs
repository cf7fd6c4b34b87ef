/*
 * Drives the HUD tile for one researcher slot at the maester's tower, chosen by ResearcherIndex.
 * Start resolves the slot's static item, subscribes to researcher and fixed-building bag updates,
 * and reads the tower. The researcher entry's property changes for research and unlock state
 * refresh the tile. Two per-frame handlers on the Unity task scheduler are attached only while
 * needed: one while a research ID is set, which copies that research's time remaining into
 * SecondsRemaining, and one while ShowTemporaryTime is true, which mirrors the entry's own
 * remaining time. UpdateMaesterTower sets visibility, while UpdateActivityState sets only the
 * text, idle and temporary-time flags.
 */
using GameClient;
using GameShared;
using System.ComponentModel;
using Turbine;
using Turbine.Unity;
using Turbine.Threading.Tasks;

public class HUDTimerEntry_Researcher : HUDTimerEntry
{
	/// <summary>
	/// Selects the entry in ResearcherModel.slotToItem. It is read once in Start.
	/// </summary>
	public int ResearcherIndex = 0;

    private ResearcherModelEntry researcherEntry;
	private BuildingModelEntry maesterTower;
    private long researchInProgressIID;
    private ResearchModelEntry researchInProgressEntry;
    private BuildingResearchingModel researchingModel;
	private Item researcherItem;
	private int temporaryTimeRemaining;
	private bool showTemporaryTime;

	public ResearcherModelEntry ResearcherEntry
	{
		get { return this.researcherEntry; }
		set
		{
            // The handler is detached from the previous entry first, so only the current entry
            // drives updates.
            if (this.ResearcherEntry != null)
            {
                this.ResearcherEntry.PropertyChanged -= ResearcherEntry_PropertyChanged;
            }
			
			this.SetProperty(ref this.researcherEntry, value);
			if (this.ResearcherEntry != null)
			{
				this.ResearcherEntry.PropertyChanged += ResearcherEntry_PropertyChanged;
			}
			// The ID itself is unchanged, but raising the notification makes listeners re-read it
			// after the entry is swapped.
			this.RaisePropertyChanged("ResearchInProgressIID");
		}
	}

	public long ResearchInProgressIID
	{
		get { return this.researchInProgressIID; }
		set
		{
			if (this.SetProperty(ref this.researchInProgressIID, value))
			{

				// An ID of 0 means no research, so the entry is cleared and the per-frame poller
				// detached. A nonzero ID attaches the poller.
				if (value == 0)
				{
					this.ResearchInProgressEntry = null;
					ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.IUnityTaskScheduler_Update;
				}
				else
				{
					ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += this.IUnityTaskScheduler_Update;
				}
				
				this.UpdateActivityState();
			}
		}
	}
	
	public ResearchModelEntry ResearchInProgressEntry
	{
		get { return this.researchInProgressEntry; }
		set { this.SetProperty(ref this.researchInProgressEntry, value); }
	}
	
	public BuildingResearchingModel ResearchingModel
	{
		get { return this.researchingModel; }
		set
		{
			this.SetProperty(ref this.researchingModel, value);
			this.UpdateActivityState();
		}
	}
	
	public Item ResearcherItem
	{
		get { return this.researcherItem; }
		set { this.SetProperty(ref this.researcherItem, value); }
	}
	
	public int TemporaryTimeRemaining
	{
		get { return this.temporaryTimeRemaining; }
		set { this.SetProperty(ref this.temporaryTimeRemaining, value); }
	}
	
	public bool ShowTemporaryTime
	{
		get { return this.showTemporaryTime; }
		set
		{
			// The handler is attached or detached only on a real change, so setting true
			// repeatedly attaches it once.
			if (this.SetProperty(ref this.showTemporaryTime, value))
			{
				if (value)
				{
					ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += this.IUnityTaskScheduler_UpdateTemporaryTimeRemaining;
				}
				else
				{
					ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.IUnityTaskScheduler_UpdateTemporaryTimeRemaining;
				}
			}
		}
	}
	
	public BuildingModelEntry MaesterTower
	{
		get { return this.maesterTower; }
		set { this.SetProperty(ref this.maesterTower, value); }
	}
	
	private void Start()
	{
        ServiceProvider.Current
            .GetRequiredService<InventoryCache>()
            .InventoryUpdated += InventoryCache_InventoryUpdate;
		
		ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
		// The slot index picks the researcher's data ID, which is then resolved to its static
		// item.
		DataID researcherID = ServiceProvider.Current.GetRequiredService<ResearcherModel>().slotToItem[this.ResearcherIndex];
		this.ResearcherItem = itemTable.Get(researcherID);
		
		this.UpdateMaesterTower();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
        ServiceProvider.Current
            .GetRequiredService<InventoryCache>()
            .InventoryUpdated -= InventoryCache_InventoryUpdate;
		// The per-frame pollers and the entry's handler go too, so nothing calls into the destroyed tile.
		ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.IUnityTaskScheduler_Update;
		ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update -= this.IUnityTaskScheduler_UpdateTemporaryTimeRemaining;
		if (this.ResearcherEntry != null)
		{
			this.ResearcherEntry.PropertyChanged -= ResearcherEntry_PropertyChanged;
		}
	}
	
	private void InventoryCache_InventoryUpdate(object sender, InventoryUpdatedEventArgs args)
    {
        if (args.BagType != ReservedDataID.ResearcherBag && args.BagType != ReservedDataID.BuildingBagFixed)
        {
            return;
        }

		// Reading the tower sets ResearchingModel, whose setter already derives the state. This
		// call then derives it once more.
		this.UpdateMaesterTower();
		this.UpdateActivityState();
    }

	public void IUnityTaskScheduler_UpdateTemporaryTimeRemaining(object sender, System.EventArgs args)
	{
		// Stops the temporary display when there is no entry, the slot is 0, the entry has no time
		// left, or the main countdown is running. Setting the flag to false detaches this handler
		// from the update event.
		if (this.ResearcherEntry == null || this.ResearcherEntry.Slot == 0 || this.ResearcherEntry.TimeRemaining <= 0 || this.SecondsRemaining != 0)
		{
			this.ShowTemporaryTime = false;
			return;
		}
		
		this.TemporaryTimeRemaining = this.ResearcherEntry.TimeRemaining;
	}
	
	public void IUnityTaskScheduler_Update(object sender, System.EventArgs args)
	{
		// The countdown is forced to 0 whenever the researcher is idle or has no research ID. The
		// poller itself stays attached until the ID returns to 0.
		if (this.ResearcherEntry == null || !this.ResearcherEntry.IsResearching || this.ResearchInProgressIID == 0)
		{
			this.SecondsRemaining = 0;
			return;
		}
		
		// The research entry is resolved lazily because it may not be loaded yet when the ID
		// arrives. If the lookup fails the entry stays null and this frame is skipped.
		if(this.ResearchInProgressEntry == null)
		{
            if (ResearchModel.Current == null)
            {
                return;
            }
            ResearchModelEntry tResearchModelEntry;
            ResearchModel.Current.TryGetResearchEntry(this.ResearchInProgressIID, out tResearchModelEntry);
            this.ResearchInProgressEntry = tResearchModelEntry;
            if (this.ResearchInProgressEntry == null)
            {
                return;
            }
		}
		// Assigned through the property so that change notifications fire every frame the value
		// moves.
		this.SecondsRemaining = this.ResearchInProgressEntry.TimeRemaining;
	}
	
	private void UpdateMaesterTower()
	{
		// This can be null. In that case ResearchingModel keeps its previous value.
		this.MaesterTower = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.MaestersTower);
		
		if (this.MaesterTower != null)
		{
			this.ResearchingModel = this.MaesterTower.ResearchingModel;
		}
		
		// The researcher part is hidden when this entry is not the next one available to purchase,
		// or when the tower is upgrading.
		bool hideResearcher = false;
		
		if (this.ResearcherEntry != ResearcherModel.Current.NextAvailableToPurchase)
		{
			hideResearcher = true;
		}
		
		if (this.MaesterTower != null && this.MaesterTower.IsUpgrading)
		{
			hideResearcher = true;
		}
		
		bool hideMaester = (this.MaesterTower == null || this.MaesterTower.Level <= 0);

		bool hideCantAfford = this.ResearcherEntry == null || !this.ResearcherEntry.IsFreeOrUnlocked;
		
		// For example, an owned researcher with a level 3 tower has hideCantAfford false and shows
		// even when it is not next to buy. An unowned researcher shows only if it is the next
		// purchase and the tower is not upgrading.
		this.Hidden = hideMaester || (hideCantAfford && hideResearcher);
	}

	public override void UpdateActivityState()
	{
		// A tower upgrade takes precedence over every researcher state. The Text values below are
		// set as literal keys.
		if (this.MaesterTower != null && this.MaesterTower.IsUpgrading)
		{
			this.Text = "HUDTIMER_UPGRADING";
			this.IsIdle = false;
		}
		else if (this.ResearcherEntry == null || !this.ResearcherEntry.IsFreeOrUnlocked)
		{
			this.Text = "RESEARCHER_UNOWNED";
			this.IsIdle = false;
			this.ShowTemporaryTime = false;
		}
		else if (!this.ResearcherEntry.IsResearching && this.ResearcherEntry.IsFreeOrUnlocked)
		{
			this.Text = "RESEARCHER_INACTIVE";
			this.IsIdle = true;
			// Only slots with an index above 0 show the temporary time.
			this.ShowTemporaryTime = this.ResearcherIndex > 0;
		}
		else if (this.ResearcherEntry.IsResearching)
		{
			// Until the research entry has been resolved by the poller, the text keeps its
			// previous value.
			if (this.ResearchInProgressEntry != null)
			{
				this.Text = this.ResearchInProgressEntry.TechStaticData.Name;
			}
			this.ShowTemporaryTime = false;
			this.IsIdle = false;
		}
		else
		{
			this.Text = "RESEARCHER_INACTIVE";
			this.IsIdle = true;
			this.ShowTemporaryTime = this.ResearcherIndex > 0;
		}
	}

	public override void PerformHUDTimerAction()
	{
        
        // The view moves to the tower only when no panel is open.
        if(ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.CurrentPanelType == PanelType.None)
        {
            BuildingModel.Current.GoToBuilding(ReservedDataID.MaestersTower, false);
        }
		

		// MaesterTower and ResearcherEntry are dereferenced directly here.
		if (this.MaesterTower.IsUpgrading)
		{
			// if tower is upgrading show the accelerate upgrade popup
			var opts = new PanelOptions();
			opts.panelType = PanelType.AccelerationBuilding;
            opts.DataContext = new BuildingAccelerationModel();
            opts.ModelInitArg = this.MaesterTower;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
		else if (!this.ResearcherEntry.IsFreeOrUnlocked)
		{
			// if researcher is not unlocked or not free then display the unlock dialog
			ResearcherModel.Current.PurchaseResearcherDialogDeferred();
		}
		else if (this.ResearcherEntry.IsResearching)
		{
			// if is researching show the accelerate popup
			var opts = new PanelOptions();
			opts.panelType = PanelType.AccelerationResearch;
            opts.DataContext = new ResearchAccelerationModel();
            opts.ModelInitArg = this.ResearchInProgressEntry;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
		}
		else
		{
			// if not researching so gotoresearch panel
			var opts = new PanelOptions();
			opts.panelType = PanelType.ResearchPanel;
            ServiceProvider.Current
                .GetRequiredService<PanelViewService>()
                .PanelViewStack
                .PushPanelDeferred(opts);
        }
	}

    protected override void RefreshTimers()
    {
        base.RefreshTimers();

		// With no resolved research the countdown falls to 0. Start and finish times are copied
		// only when a researching model is also held.
		if (this.ResearchInProgressEntry != null)
		{
			this.SecondsRemaining = this.ResearchInProgressEntry.TimeRemaining;
			
			if (this.ResearchingModel != null)
			{
				this.StartTimeUtc = this.ResearchingModel.StartTimeUtc;
				this.FinishTimeUtc = this.ResearchingModel.FinishTimeUtc;
			}
		}
		else
		{
			this.SecondsRemaining = 0;
		}
    }
	
	public void ResearcherEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Only the IsResearching and IsFreeOrUnlocked changes refresh the tile, and all others are
		// ignored.
		if (e.PropertyName != "IsResearching" && e.PropertyName != "IsFreeOrUnlocked")
		{
			return;
		}
		
		this.UpdateActivityState();
	}
}
