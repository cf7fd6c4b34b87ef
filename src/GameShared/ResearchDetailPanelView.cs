/*
 * Drives the detail panel for one selected research entry and exposes its values as bindable
 * properties: level, max-rank state, research time, power and property buffs, building, research
 * and item requirements, and resource costs. Setting the selection sets Level, whose setter
 * recomputes time, buffs and requirements and marks the panel dirty. The next Update then rebuilds
 * costs, gold prices and command states. Commands start normal or gold-paid instant research
 * through ResearchService, then apply the response to inventory, analytics and a local
 * notification. Awake and OnEnable must run before a selection is set, because the recomputation
 * reads the tech table and research speed they load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Turbine;
using Turbine.Unity;
using Turbine.Unity.Styling;
using Turbine.Collections;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Logging;
using Turbine.Threading.Tasks;

using GameClient;
using GameShared;
using GameShared.Error;
using ServiceClients;
using ItemServiceClient;
using ResearchServiceClient;

namespace GameShared
{
	class ResearchDetailPanelView : NotificationMonoBehaviour, IInitializable
	{
		// bindable properties and backing fields by code generation (white list)
		#region <!-- bindable properties and backing fields -->
		public static readonly IBindingTarget LevelProperty = PropertyBindingTarget.Register<ResearchDetailPanelView>("Level", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
		#endregion <!-- bindable properties and backing fields -->

		/// <summary>
		/// Loaded in OnEnable. Its value shortens the research time, and the same value times 100
		/// gives TimeRatio.
		/// </summary>
		private PropertyModelEntry drivenResearchSpeed;

		DataID requiredBuildingID;

		public BindingsCollection bindingsCollection;

		/// <summary>
		/// Set whenever level values or the wallet change. Update consumes it, and UpdateCosts
		/// clears it after rebuilding.
		/// </summary>
		bool isDirty;

		public UnityEngine.Sprite icon;

		TechTable techTable;

		public TechTable TechTable
		{
			get { return techTable; }
			private set
			{
				SetProperty(ref techTable, value);
			}
		}

		ResearchModelEntry currentSelection;

		NotifyList<ItemRequirementEntry> itemReqList;
		NotifyList<BuildingRequirementEntry> buildingReqList = new NotifyList<BuildingRequirementEntry>();
		NotifyList<ResearchRequirementEntry> researchReqList = new NotifyList<ResearchRequirementEntry>();

		int baseResearchTime;
		int moddedResearchTime;
		double realModdedResearchTime;
		double timeRatio;

		List<PropertyModderEntry> properties;
		double nextPropertyLevel;

		BuildingModelEntry maesterTower;

		List<ItemRequirementEntry> resourceCosts;

		int level;

		List<ResearchBuffEntry> researchBuffs = new List<ResearchBuffEntry>();

		/// <summary>
		/// Gold that covers the missing resource and item costs only. It stays 0 while the
		/// selection is already being researched.
		/// </summary>
		long missingResourcesGoldCost = 0;

		/// <summary>
		/// Any arg that is not a ResearchModelEntry, including null, becomes an empty entry.
		/// Assigning CurrentSelection already runs the level recomputation, so BuildingReqList
		/// holds its single row before InitializeRequiredResearch offsets its stripes by that
		/// count.
		/// </summary>
		public void Initialize( object arg, object pType )
		{
			ResearchModelEntry newSelection = arg as ResearchModelEntry;
			if( newSelection == null )
			{
				newSelection = new ResearchModelEntry();
			}
			CurrentSelection = newSelection;

			InitializeRequiredResearch();

			if( bindingsCollection == null )
			{
				bindingsCollection = new BindingsCollection( this );
			}

			BindingBase levelBinding = Binding.Create(newSelection, "Level");
			bindingsCollection.SetBinding(LevelProperty, levelBinding);

			ResearcherModel.Current.OnNumResearchersChange -= OnActiveResearchersChange;
			ResearcherModel.Current.OnNumResearchersChange += OnActiveResearchersChange;

			InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			// Guarded like the one above so a reused panel keeps a single handler.
			inventoryCache.InventoryUpdated -= HandleInventoryUpdate;
			inventoryCache.InventoryUpdated += HandleInventoryUpdate;
		}

		void OnEnable()
		{
			PropertyModel propModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();
			drivenResearchSpeed = propModel.GetPropertyModelEntry(ReservedDataID.Driven_ResearchSpeed);
			// A speed change recomputes only the modded time and TimeRatio. It does not mark the
			// panel dirty, so FinishNowCost is refreshed on the next level or wallet change.
			drivenResearchSpeed.PropertyChanged += ResearchSpeedUpdated;

			ResearcherModel.Current.UpdateNumResearchers();
		}




		private ILogger Log { get; set; }

		void Awake()
		{
			Log = LogManager.GetLogger<ResearchDetailPanelView>();

			techTable = StaticDataProvider.Get<TechTable>();

			// Data ID of the Maester's Tower, used as the building in the single building
			// requirement row.
			requiredBuildingID = StaticDataProvider.Get<BuildingTable>().Get(ReservedDataID.MaestersTower.ID).DID;
		}

		public void Update( )
		{
			// Deferring the rebuild to Update means several changes within one frame cause a
			// single cost and gold recalculation.
			if( isDirty )
			{
				UpdateCosts();
				UpdateButtons();
			}
		}

		public ResearchModelEntry CurrentSelection
		{
			get { return currentSelection; }
			set
			{
				SetProperty(ref currentSelection, value);

				Level = CurrentSelection.Level;
			}
		}

		public NotifyList<BuildingRequirementEntry> BuildingReqList
		{
			get { return buildingReqList; }
			set
			{
				SetProperty(ref buildingReqList, value);
			}
		}

		public NotifyList<ResearchRequirementEntry> ResearchReqList
		{
			get { return researchReqList; }
			set
			{
				SetProperty(ref researchReqList, value);
			}
		}

		public NotifyList<ItemRequirementEntry> ItemReqList
		{
			get { return itemReqList; }
			set
			{
				SetProperty(ref itemReqList, value);
			}
		}

		public int BaseResearchTime
		{
			get { return baseResearchTime; }
			private set
			{
				SetProperty(ref baseResearchTime, value);
			}
		}

		// Modded (or buffed) research time
		public int ModdedResearchTime
		{
			get { return moddedResearchTime; }
			private set
			{
				SetProperty(ref moddedResearchTime, value);
			}
		}

		public double RealModdedResearchTime 
		{ 
			get { return realModdedResearchTime; } 
			private set 
			{ 
				realModdedResearchTime = value;
				// The truncated whole-second value feeds the displayed time and the researcher time
				// check; the fractional value feeds gold cost for new research.
				ModdedResearchTime = (int)value;
			} 
		}

		public double TimeRatio
		{
			get { return timeRatio; }
			private set
			{
				// The ratio is rounded to three decimals before it is stored, so 12.3456 becomes
				// 12.346.
				SetProperty(ref timeRatio, Math.Round(value, 3)); 
			}
		}

		public List<PropertyModderEntry> Properties
		{
			get { return properties; }
			set
			{
				SetProperty(ref properties, value);
			}
		}

		public List<ResearchBuffEntry> ResearchBuffs
		{
			get { return researchBuffs; }
			set
			{
				SetProperty(ref researchBuffs, value);
			}
		}

		public double NextPropertyLevel
		{
			get { return nextPropertyLevel; }
			set
			{
				SetProperty(ref nextPropertyLevel, value);
			}
		}

		public BuildingModelEntry MaestersTower
		{
			get 
			{
				if( maesterTower == null )
				{
					// The tower is looked up once and cached. A null result is looked up again on
					// the next access.
					maesterTower = ServiceProvider.Current.GetRequiredService<BuildingModel>().
						GetHighestLevelModelEntryForBuildingDID(ReservedDataID.MaestersTower);
				}
				return maesterTower;
			}
		}

		public List<ItemRequirementEntry> ResourceCosts
		{
			get{ return resourceCosts; }
			set
			{
				resourceCosts = value;
				// The four resource cost and met getters read this list, so every assignment must
				// announce all eight of them.
				RaiseCurrencyChanges();
			}
		}

		public int Level
		{
			get{ return level; }
			private set
			{
				SetProperty(ref level, value);

				// For example, with MaxRanks 5 a Level of 5 is at max rank, and NextLevel is then
				// not re-announced.
				AtMaxRank = (Level >= CurrentSelection.TechStaticData.MaxRanks);

				if(!AtMaxRank) { RaisePropertyChanged("NextLevel"); }

				// This runs on every assignment, even when the value is unchanged, because the
				// result of SetProperty is not checked.
				UpdateResearchValues();
			}
		}

		public int NextLevel
		{
			get{ return Level + 1; }
		}

		public long FoodCost
		{
			get{ return GetResourceCost(ReservedDataID.CurrencyFood); }
		}

		public bool FoodCostIsMet
		{
			get{ return GetResourceCostMet(ReservedDataID.CurrencyFood); }
		}

		public long WoodCost
		{
			get{ return GetResourceCost(ReservedDataID.CurrencyWood); }
		}

		public bool WoodCostIsMet
		{
			get{ return GetResourceCostMet(ReservedDataID.CurrencyWood); }
		}

		public long IronCost
		{
			get{ return GetResourceCost(ReservedDataID.CurrencyIron); }
		}

		public bool IronCostIsMet
		{
			get{ return GetResourceCostMet(ReservedDataID.CurrencyIron); }
		}

		public long StoneCost
		{
			get{ return GetResourceCost(ReservedDataID.CurrencyStone); }
		}

		public bool StoneCostIsMet
		{
			get{ return GetResourceCostMet(ReservedDataID.CurrencyStone); }
		}

		public long MissingResourcesGoldCost 
		{ 
			get{ return missingResourcesGoldCost; } 
			set
			{
				SetProperty(ref missingResourcesGoldCost, value); 
			}
		}

		bool atMaxRank;
		public bool AtMaxRank
		{
			get { return atMaxRank; }
			private set
			{
				SetProperty(ref atMaxRank, value);
			}
		}

		int requiredBuildingLevel;
		private int RequiredBuildingLevel
		{
			get { return requiredBuildingLevel; }
			set
			{
				SetProperty(ref requiredBuildingLevel, value);
			}
		}

		ICommand startResearchCommand;
		ICommand openConfirmResearchCommand;
		ICommand startInstantResearchCommand; 
		ICommand finishNowCommand;
		ICommand confirmedFinishNowCommand;

		private void RaiseCurrencyChanges()
		{
			RaisePropertyChanged("FoodCost");
			RaisePropertyChanged("WoodCost");
			RaisePropertyChanged("IronCost");
			RaisePropertyChanged("StoneCost");

			RaisePropertyChanged("FoodCostIsMet");
			RaisePropertyChanged("WoodCostIsMet");
			RaisePropertyChanged("IronCostIsMet");
			RaisePropertyChanged("StoneCostIsMet");
		}

		/// <summary>
		/// GetProperties must come before UpdateResearchBuffs, which iterates Properties. Costs and
		/// gold prices are not computed here; the dirty flag defers them to Update.
		/// </summary>
		private void UpdateResearchValues()
		{
			RaiseCurrencyChanges();
			GetProperties();
			UpdateResearchTime();
			UpdateResearchBuffs();
			UpdateRequiredBuildingLevel();

			isDirty = true;
		}

		/// <summary>
		/// The list always holds exactly one row: the tower at the level the tech table requires
		/// for the current Level. That row is offset 0 of the stripe, so it is highlighted.
		/// </summary>
		private void UpdateRequiredBuildingLevel()
		{
			BuildingReqList.Clear();
			RequiredBuildingLevel = TechTable.Get(CurrentSelection.DataID).GetBuildingLevelRequirementForTechLevel(Level);

			BuildingRequirement buildingReq = new BuildingRequirement( requiredBuildingID, RequiredBuildingLevel );
			BuildingReqList.Add( new BuildingLevelRequirementEntry{ BuildingReq =  buildingReq, HighlightRow = true } );
		}

		private void UpdateResearchTime()
		{
			BaseResearchTime = TechTable.Get(CurrentSelection.DataID).GetResearchTimeForTechLevel(Level);

			UpdateModdedResearchTime();
		}

		private void UpdateModdedResearchTime()
		{
			// New research is priced in gold from this fractional time.
			RealModdedResearchTime = PropertyModel.CalculateBuffReduceFormula(BaseResearchTime, drivenResearchSpeed.PropertyValue);
			// For example, a speed value of 0.25 gives a TimeRatio of 25.
			TimeRatio = (drivenResearchSpeed.PropertyValue * 100);
		}

		/// <summary>
		/// This reads ResourceCosts and ItemReqList through GetGoldCost, so it runs at the end of
		/// UpdateCosts, after both lists are built.
		/// </summary>
		private void UpdateInstantGoldCost()
		{
			if (ResearchModel.Current.ResearchInProgress.Contains(CurrentSelection))
			{
				// Research already running only needs gold for its time remaining, as its entry
				// prices it, and no missing resources apply.
				CurrentSelection.FinishNowCost = GoldConversionUtils.SecondsToGold(CurrentSelection.TimeRemaining);
				MissingResourcesGoldCost = 0;
			}
			else
			{
				// This prices the whole modded time plus all costs. GetGoldCost(0) below prices
				// the resource and item costs alone.
				CurrentSelection.FinishNowCost = GetGoldCost(RealModdedResearchTime);
				MissingResourcesGoldCost = GetGoldCost(0);
			}
		}

		private void GetProperties() 
		{
			var propertyModderTable = StaticDataProvider.Get<PropertyModderTable>();
			Properties = propertyModderTable.Get(CurrentSelection.DataID).PropMods;
		} 

		/// <summary>
		/// The first row shows power. Its current value is the power at Level-1 and its next value
		/// is the power at Level. At Level 2 these are GetPowerForTechLevel(1) and
		/// GetPowerForTechLevel(2); at Level 0 the current value is "0". Property rows follow at
		/// stripe offsets starting at 1, so they alternate with the highlighted power row.
		/// </summary>
		private void UpdateResearchBuffs()
		{
			ResearchBuffs.Clear();
			List<ResearchBuffEntry> researchBuffs = new List<ResearchBuffEntry>();

			// Add level as a buff
			ResearchBuffEntry levelProp = new ResearchBuffEntry();

			if (Level > 0)
			{
				levelProp.CurrentPropertyAmount = "" + TechTable.Get(CurrentSelection.DataID).GetPowerForTechLevel(Level-1);
				levelProp.AtMaxRank = Level >= CurrentSelection.TechStaticData.MaxRanks;
			}
			else
			{
				levelProp.CurrentPropertyAmount = "0";
			}

			levelProp.NextPropertyAmount = "" + TechTable.Get(CurrentSelection.DataID).GetPowerForTechLevel(Level);
			levelProp.Name = LocalizationService.Current.Get("PROFILE_POWER");
			levelProp.HighlightRow = true;
			researchBuffs.Add( levelProp );

			// Add research buffs
			for (int i = 0; i < Properties.Count; i++)
			{
				ResearchBuffEntry resBuff = new ResearchBuffEntry();
				resBuff.PropertyProg = Properties[i];
				resBuff.Level = Level;
				resBuff.AtMaxRank = Level >= CurrentSelection.TechStaticData.MaxRanks;
				resBuff.HighlightRow = ShouldHighlightRow(i + 1);
				researchBuffs.Add( resBuff );
			}

			// Assigning a new list reference, rather than refilling the cleared one, lets
			// SetProperty see a change and notify bindings.
			ResearchBuffs = researchBuffs;
		}

		/// <summary>
		/// Builds one row per prerequisite in the tech's static data, striped after the building
		/// rows. With one building row, prerequisite 0 gets offset 1 (plain) and prerequisite 1
		/// gets offset 2 (highlighted). Each row carries IsMaesterChain from the selection.
		/// </summary>
		public void InitializeRequiredResearch()
		{
			ResearchReqList.Clear();

			for( int i = 0; i < CurrentSelection.TechStaticData.RequiredResearch.Count; i++ )
			{
				ResearchRequirementEntry researchReq = new ResearchRequirementEntry
				{
					ResearchStaticData = TechTable.Get(CurrentSelection.TechStaticData.RequiredResearch[i].DID), 
					RequiredLevel = CurrentSelection.TechStaticData.RequiredResearch[i].Level,
					HighlightRow = ShouldHighlightRow(i + (BuildingReqList.Count)),
					CurrPanelIsMaesterChain = CurrentSelection.IsMaesterChain
				};

				ResearchReqList.Add( researchReq );
			}
		}

		/// <summary>
		/// Each cost's quantity comes from its progression value at the current Level. Food, wood,
		/// stone and iron go to ResourceCosts and everything else goes to ItemReqList. Entries with
		/// a quantity of 0 or less are dropped, so an absent resource reads as cost 0 and met. Item
		/// rows are striped using their index in the static cost list, not their position in
		/// ItemReqList.
		/// </summary>
		private void UpdateCosts()
		{
			var newReqList = new NotifyList<ItemRequirementEntry>();
			var newResReqList = new List<ItemRequirementEntry>();

			for( int i = 0; i < CurrentSelection.TechStaticData.Costs.Count; i++ )
			{
				var itemProgression = CurrentSelection.TechStaticData.Costs[i];
				var progression = StaticDataProvider.Get<ProgressionTable>().Get(itemProgression.Progression);

				var reqEntry = new ItemRequirementEntry
				{
					ItemReq = new ItemQuantity( CurrentSelection.TechStaticData.Costs[i].Item, progression.GetValue<int>(Level) )
				};

				// Resources (ie food, wood, iron, stone) should be handled independently, while other costs tracked generally
				if( itemProgression.Item == ReservedDataID.CurrencyFood
					|| itemProgression.Item == ReservedDataID.CurrencyWood
					|| itemProgression.Item == ReservedDataID.CurrencyStone
					|| itemProgression.Item == ReservedDataID.CurrencyIron )
				{
					if( reqEntry.ItemReq.Quantity > 0 )
					{
						newResReqList.Add( reqEntry );
					}
				}
				else
				{
					if( reqEntry.ItemReq.Quantity > 0 )
					{
						reqEntry.HighlightRow = ShouldHighlightRow(i + (BuildingReqList.Count + ResearchReqList.Count) );
						newReqList.Add( reqEntry );
					}
				}
			}
			ItemReqList = newReqList;

			ResourceCosts = newResReqList;

			RaisePropertyChanged( "ItemReqList" );
			RaisePropertyChanged( "ResourceCosts" );
			UpdateResourceHighlightOrder();
			// This must follow the list assignments, because gold prices are computed from them.
			UpdateInstantGoldCost();

			isDirty = false;
		}

		/// <summary>
		/// Resource rows continue the stripe after the building, research and item rows. With 1+2+1
		/// rows before them, the first resource gets offset 4 and is highlighted.
		/// </summary>
		private void UpdateResourceHighlightOrder()
		{
			for( int i = 0; i < ResourceCosts.Count; i++)
			{
				ResourceCosts[i].HighlightRow = ShouldHighlightRow(i + (BuildingReqList.Count + ResearchReqList.Count + ItemReqList.Count));
			}
		}

		private bool ShouldHighlightRow(int offset)
		{
			// Even offsets are highlighted, odd offsets are plain.
			return (offset % 2 == 0);
		}

		private void ResearchSpeedUpdated(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			UpdateModdedResearchTime();
		}

		protected override void OnDestroy()
		{
			if(drivenResearchSpeed != null) { drivenResearchSpeed.PropertyChanged -= ResearchSpeedUpdated; }

			// Any exception from looking up the inventory cache or removing the handler is
			// swallowed, so teardown continues.
			try
			{
				InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
				inventoryCache.InventoryUpdated -= HandleInventoryUpdate;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the quantity of the first matching resource row. A null list or no matching row
		/// gives 0.
		/// </summary>
		private long GetResourceCost(DataID item)
		{
			if (ResourceCosts == null)
				return 0;

			for(int i = 0; i < ResourceCosts.Count; i++)
			{
				if(item == ResourceCosts[i].ItemReq.Item) { return ResourceCosts[i].ItemReq.Quantity; }
			}
			return 0;
		}

		private bool GetResourceCostMet(DataID item)
		{
			// A null list or no matching row counts as met, which matches a cost of 0.
			if (ResourceCosts == null)
				return true;
			
			for(int i = 0; i < ResourceCosts.Count; i++)
			{
				if(item == ResourceCosts[i].ItemReq.Item) { return ResourceCosts[i].IsMet; }
			}
			return true;
		}

		public bool CanAffordResources()
		{
			// Currency notices are re-raised so bound views refresh before all four resources are
			// required to be met.
			RaiseCurrencyChanges();
			return (FoodCostIsMet && WoodCostIsMet && StoneCostIsMet && IronCostIsMet);
		}

		#region   <!-- research completion time reduction billing -->
		/// <summary>
		/// Combines the resource and item requirements with time in seconds. Both lists must
		/// already be built by UpdateCosts. A time of 0 prices only the missing items.
		/// </summary>
		public long GetGoldCost(double time)
		{
			List<ItemQuantity> itemRequirements = new List<ItemQuantity>();
			for(int i = 0; i < ResourceCosts.Count; i++)
			{
				itemRequirements.Add(ResourceCosts[i].ItemReq);
			}

			for(int i = 0; i < ItemReqList.Count; i++)
			{
				itemRequirements.Add(ItemReqList[i].ItemReq);
			}

			// time is in seconds
			return GoldConversionUtils.CalculateInstantCost( itemRequirements, time, 1);
		}

		private void OnActiveResearchersChange(int oldValue, int newValue)
		{
			// A change in the researcher count can open or close a slot, so both start commands
			// re-evaluate CanStartResearch.
			startResearchCommand.SafeUpdate();
			startInstantResearchCommand.SafeUpdate();
		}

		protected void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
		{
			// A researcher bag change only refreshes the buttons. A wallet change can alter which
			// costs are met and the gold prices, so it schedules a full rebuild on the next
			// Update.
			if ((args.BagType == ReservedDataID.ResearcherBag))
			{
				UpdateButtons();
			}

			if ((args.BagType == ReservedDataID.WalletBag))
			{
				isDirty = true;
			}
		}

		public ICommand StartResearchCommand
		{
			get
			{
				if (startResearchCommand == null)
				{
					startResearchCommand = new PromiseCommand(
						arg => StartResearch(false),
						arg => CanStartResearch(false)
					);
				}

				return startResearchCommand;
			}
		}

		private void OpenConfirmBuyMissingResources(long goldCost)
		{
			string itemName = LocalizationService.Current.Get(CurrentSelection.TechStaticData.Name);
			string description = string.Format(LocalizationService.Current.Get("GOLDSPEND_RESEARCHMISSINGRESOURCES"), goldCost);
			// Confirming starts normal research and pays goldCost for the shortfall.
			DialogUtils.ConfirmGoldSpendDialog(itemName, description, new RelayCommand(arg => StartResearchEvent(false, goldCost)));
		}

		public ICommand OpenConfirmResearchCommand
		{
			get 
			{ 
				if( openConfirmResearchCommand == null )
				{
					// Shows a gold confirmation priced at FinishNowCost; confirming runs
					// StartInstantResearchCommand.
					openConfirmResearchCommand = new RelayCommand(
						arg => OpenConfirmResearchNow(this.StartInstantResearchCommand),
						arg => CanStartResearch(true)
					);
				}
				return openConfirmResearchCommand;
			}
		}

		private void OpenConfirmResearchNow(ICommand command)
		{
			string itemName = LocalizationService.Current.Get(CurrentSelection.TechStaticData.Name);
			string description = string.Format(LocalizationService.Current.Get("GOLDSPEND_RESEARCHTHIS"), CurrentSelection.FinishNowCost);
			DialogUtils.ConfirmGoldSpendDialog(itemName, description, command);
		}

		public ICommand StartInstantResearchCommand
		{
			get
			{
				if( startInstantResearchCommand == null )
				{
					startInstantResearchCommand = new PromiseCommand(
						arg => StartResearch(true),
						arg => CanStartResearch(true)
					);
				}

				return startInstantResearchCommand;
			}
		}

		/// <summary>
		/// Normal research needs a free researcher slot and a tower that is not upgrading. Both
		/// kinds need a tower at or above RequiredBuildingLevel and every prerequisite met. A
		/// resource shortfall does not disable the commands; StartResearch offers to pay it in
		/// gold.
		/// </summary>
		private bool CanStartResearch(bool isInstant)
		{
			if (!isInstant && ResearchModel.Current.ResearchInProgress.Count >= ResearcherModel.Current.SlotToResearcher.Count)
			{
				return false;
			}

			if (!isInstant && MaestersTower != null && MaestersTower.IsUpgrading)
			{
				return false;
			}

			if (MaestersTower == null || RequiredBuildingLevel > MaestersTower.Level)
			{
				return false;
			}

			if( !ResearchRequirementsMet() )
			{
				return false;
			}

			return true;
		}

		private IPromise StartResearch(bool isInstant)
		{
			// Example: with 2 research in progress and 2 researchers, the purchase dialog opens.
			// After confirmation the method runs again in the same mode. The returned promise
			// settles with the dialog, not with the retried research.
			if (!isInstant && ResearchModel.Current.ResearchInProgress.Count >= ResearcherModel.Current.NumResearchers)
			{
				var promiseOfPurchase = ResearcherModel.Current.PurchaseResearcherDialogDeferred();

				return promiseOfPurchase.Then(delegate(bool confirmed) {
					if (confirmed)
					{
						StartResearch(isInstant);
					}
				});
			}
			else if(!isInstant && ResearchModel.Current.ResearchInProgress.Count >= 1 && !ResearcherModel.Current.GotTime(moddedResearchTime))
			{
				// When at least one research is already running, a researcher who lacks time for
				// the whole-second modded time triggers a renewal dialog and then a retry.
				var promiseOfPurchase = ResearcherModel.Current.RenewResearcherTimeDialogDeferred();

				return promiseOfPurchase.Then(delegate(bool confirmed) {
					if (confirmed)
					{
						StartResearch(isInstant);
					}
				});
			}

			// Instant research pays for its time and all costs, and normal research with
			// everything affordable pays nothing. Normal research with a shortfall returns null
			// after opening the missing-resource dialog, which continues through
			// StartResearchEvent.
			long goldCost = 0;

			if (isInstant)
			{
				goldCost = goldCost + GetGoldCost(RealModdedResearchTime);
			}
			else
			{
				if (!CanAffordResources() || !ItemRequirementsMet())
				{
					goldCost = goldCost + GetGoldCost(0);
					OpenConfirmBuyMissingResources(goldCost);
					return null;
				}
			}
			return StartResearchEvent(isInstant, goldCost);
		}

		private IPromise StartResearchEvent(bool isInstant, long goldCost)
		{
			// No request is sent when a positive gold cost cannot be afforded; null is returned
			// instead.
			if( goldCost > 0 && !PurchaseUtils.CanAffordCurrency( ReservedDataID.CurrencyGold, goldCost ) )
			{
				return null;
			}

			// Set up our event for analytics
			// For now this must be done before the server request because we need inventory deltas.
			ResearchStart researchStartEvent = null;
			try
			{
				researchStartEvent = AnalyticEventUtils.PrepareResearchEvent(CurrentSelection, ResourceCosts, ItemReqList);
			}
			catch(Exception ex)
			{
				Log.Error("Failed to prepare research event, Error: [{0}]", ex);
			}

			var service = ServiceProvider.Current.GetRequiredService<ResearchService>();
			// Level+1 is the rank being researched. Failures in analytics or the notification are
			// logged and do not stop the inventory update; request errors go to
			// HandleResearchException.
			return service.ResearchDeferred(CurrentSelection.DataID.ID, Level + 1, goldCost, isInstant)
				.Then(Scheduler, response =>
				{
					// Finish research analytic event.
					try
					{
						AnalyticEventUtils.FinalizeResearchEvent(researchStartEvent, response, goldCost, CurrentSelection.ID, RealModdedResearchTime);
					}
					catch(Exception ex)
					{
						Log.Error("Failed to finalize research event [{0}], Error: [{1}]", researchStartEvent, ex);
					}

					InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
					inventoryCache.UpdateInventory( response );

					if( GameClient.PushNotifications.NotificationService.Current.IsSupported )
					{
						try
						{
							GameClient.PushNotifications.NotificationService.Current.LocalCoordinator.Schedule( new GameClient.PushNotifications.BuildingResearchPushNotification( CurrentSelection.MaestersTower.IID, CurrentSelection.ID ) );
						}
						catch( Exception e )
						{
							Log.Error( "Failed to schedule local push notification, Error: [{0}]", e );
						}
					}
				})
					.Catch(Scheduler, ex => HandleResearchException(ex));
		}

		#region handle errors
		/// <summary>
		/// Re-evaluates the enabled state of the start, instant start and confirm commands.
		/// </summary>
		public void UpdateButtons()
		{
			StartResearchCommand.SafeUpdate();
			StartInstantResearchCommand.SafeUpdate();
			OpenConfirmResearchCommand.SafeUpdate();
		}

		/// <summary>
		/// Every prerequisite row must be met; an empty list passes.
		/// </summary>
		private bool ResearchRequirementsMet()
		{
			for( int i = 0; i < ResearchReqList.Count; i++ )
			{
				if(!ResearchReqList[i].IsMet)
				{
					return false;
				}
			}
			return true;
		}

		private bool ItemRequirementsMet()
		{
			if (ItemReqList == null)
				return true;

			for( int i = 0; i < ItemReqList.Count; i++ )
			{
				if(!ItemReqList[i].IsMet)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Research and common game errors are handled as they are. Any other exception is wrapped
		/// in a default CommonError so it takes the same notification path.
		/// </summary>
		private void HandleResearchException(Exception ex)
		{

			if (ex is GameException<ItemServiceClient.ResearchError>)
			{
				HandleError(ex as GameException<ItemServiceClient.ResearchError>);
			}
			else if (ex is GameException<CommonError>)
			{
				HandleError(ex as GameException<CommonError> );
			}
			else
			{
				HandleError(new GameException<CommonError>(default(CommonError), ex, 0));
			}
		}

		private void HandleError<T>(GameException<T> error)
		{
			var genericNotificationError = error.AsGenericNotificationError();
			genericNotificationError.Handle();
		}
		#endregion

		/// <summary>
		/// The success and error continuations in StartResearchEvent run through this Unity task
		/// scheduler.
		/// </summary>
		private ITaskScheduler Scheduler
		{
			get { return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(); }
		}

		public ICommand FinishNowCommand
		{
			get
			{
				if (finishNowCommand == null)
				{
					// Shows a confirmation priced at FinishNowCost. Confirming runs
					// ConfirmedFinishNowCommand, which asks the tower's researching model to
					// finish the current selection.
					finishNowCommand = new RelayCommand(
						arg => OpenConfirmResearchNow(this.ConfirmedFinishNowCommand)
					);
				}

				return finishNowCommand;
			}
		}

		public ICommand ConfirmedFinishNowCommand
		{
			get
			{
				if (confirmedFinishNowCommand == null)
				{
					confirmedFinishNowCommand = new PromiseCommand(
						arg => this.MaestersTower.ResearchingModel.FinishResearchNow(CurrentSelection, false)
					);
				}

				return confirmedFinishNowCommand;
			}
		}
		#endregion   <!-- research completion time reduction billing -->

	}
}
