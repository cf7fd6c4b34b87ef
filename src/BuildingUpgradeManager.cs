/*
 * Runs a building panel that shows info, a build or an upgrade. Initialize takes a building and a
 * panel type, then subscribes to driven properties and inventory changes. OnEnable recomputes the
 * displayed values through RefreshUI, previews the next-level prefab and locks the city camera,
 * and OnDisable releases the lock and restores the platform. RefreshUI runs a fixed chain of
 * Update methods in which later steps read values set by earlier ones, and the bindable properties
 * raise change notifications for the view. The commands gate build, upgrade, instant and demolish
 * actions on the computed requirement lists and builder counts. Each action calls BuildingService,
 * updates the inventory cache and clears panels and selection once the request settles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Services.City;
using BuildingServiceClient;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using GameShared.Combat;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

public class BuildingUpgradeManager : NotificationMonoBehaviour, IInitializable
{
	/// <summary>
	/// The same reason string is passed when SlideCamera locks the camera and when OnDisable
	/// unlocks it, so the two calls pair up.
	/// </summary>
	private static readonly string CameraLockReason = "BuildingUpgradeManagerIsUp";

	public static string DemolishBuildingEffectsAssetName = "vfx_city_building_removal_pf.prefab";

	/// <summary>
	/// The driven property fields are static, so every instance shares them and each Initialize
	/// overwrites them. A change to any of them triggers OnPropertyChanged, which refreshes the
	/// panel.
	/// </summary>
	public static PropertyModelEntry drivenCurrencyGenerationProperty;

	public static PropertyModelEntry drivenConstructionSpeedProperty;

	public static PropertyModelEntry drivenTrapCapacityProperty;

	public Sprite builderIcon;

	/// <summary>
	/// Number of seconds subtracted from the real build time before the instant gold cost is
	/// computed. Initialize loads it from the constant table.
	/// </summary>
	public int instantFinishThreshold;

	private GameClient.BuildingModelEntry currentSelection;

	private BuildingSelectionService buildingSelectionService;

	/// <summary>
	/// Set true on each enable and false once a build succeeds. While it is still true, OnDisable
	/// clears the platform prefab of an unbuilt selection.
	/// </summary>
	private bool shouldNullPrefab;

	private bool showBuilderRequirement;

	private bool builderHighlightRow;

	private ICommand showDestroyConfirm;

	private ICommand openInfoPanelCommand;

	private int level;

	private int nextLevel;

	/// <summary>
	/// Set by Initialize. BuildingUpgrade and BuildingBuild show the next level and a preview; any
	/// other type shows the current level.
	/// </summary>
	private PanelType panelType = PanelType.BuildingInfo;

	/// <summary>
	/// Stats rows rebuilt by UpdatePropertyMods on every refresh.
	/// </summary>
	private NotifyList<PropertyBuildingNextDifferential> properties = new NotifyList<PropertyBuildingNextDifferential>();

	private bool troopIsUnlocked;

	private GameShared.Combat.ICombatUnit troopUnlocked;

	private int power;

	private int nextPower;

	private int capacity;

	private int nextCapacity;

	private bool isInitialBuild;

	private int buildTime;

	private double realBuildTime;

	private long instantCost;

	private List<ItemQuantity> items;

	/// <summary>
	/// Filled by UpdateRequirements. CanUpgradeBuilding and CanInstantUpgradeBuilding read IsMet on
	/// each entry.
	/// </summary>
	private NotifyList<BuildingRequirementEntry> buildingReqList = new NotifyList<BuildingRequirementEntry>();

	private NotifyList<ItemRequirementEntry> itemReqList = new NotifyList<ItemRequirementEntry>();

	private bool requirementsActive;

	private bool statsActive;

	private bool unlocksActive;

	private ICommand selectRequirementsTabCommand;

	private ICommand selectStatsTabCommand;

	private ICommand selectUnlocksTabCommand;

	private ICommand openConfirmInstantBuildCommand;

	private ICommand openConfirmInstantUpgradeCommand;

	private ICommand instantUpgradeBuildingCommand;

	private ICommand upgradeBuildingCommand;

	private ICommand buildBuildingCommand;

	private ICommand instantBuildBuildingCommmand;

	private ICommand demolishBuildingCommand;

	/// <summary>
	/// Resolved from the service provider on every access and passed to promise continuations so
	/// they run through this scheduler.
	/// </summary>
	public IUnityTaskScheduler TaskScheduler
	{
		get
		{
			return ServiceProviderExtensions.GetRequiredService<IUnityTaskScheduler>(ServiceProvider.Current);
		}
	}

	/// <summary>
	/// Assigned in Initialize, so any logging path needs Initialize to have run first.
	/// </summary>
	private ILogger Log { get; set; }

	/// <summary>
	/// Writes the looked-up entry through ref into the caller's static field, which is the same
	/// field UnsubscribeToPropertyChanged later detaches from.
	/// </summary>
	private void StartWatchingProperty(ref PropertyModelEntry entry, DataID propertyID)
	{
		entry = ServiceProviderExtensions.GetRequiredService<PropertyModel>(ServiceProvider.Current).GetPropertyModelEntry(propertyID);
		SubscribeToPropertyChanged(entry);
	}

	private void SubscribeToPropertyChanged(PropertyModelEntry entry)
	{
		// Removing before adding keeps a single subscription when the same entry is watched again
		// by a later Initialize.
		entry.PropertyChanged -= OnPropertyChanged;
		entry.PropertyChanged += OnPropertyChanged;
	}

	private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		RefreshUI();
	}

	/// <summary>
	/// Wallet changes can change affordability, so the whole panel is recomputed. Builder-bag
	/// changes only affect the builder-count flag.
	/// </summary>
	protected void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
	{
		if (args.BagType == ReservedDataID.WalletBag)
		{
			RefreshUI();
		}
		if (args.BagType == ReservedDataID.BuilderBag)
		{
			UpdateShowBuilderReq();
		}
	}

	private void OnDisable()
	{
		// Mirrors OnEnable and Initialize: handlers are removed, the lock taken in SlideCamera is
		// released and the hidden camera UI is shown again.
		UnsubscribeToPropertyChanged();
		GameCameraDirector camera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
		camera.LockCameraControl(CameraLockReason, false);
		camera.ToggleUIElements(true);
		PlatformBase selectedPlatform = BuildingSelectionService.SelectedPlatform;
		// Only build and upgrade panels place a preview in OnEnable. A building above level 0 gets
		// its current prefab back without preview. An unbuilt one has its prefab cleared unless a
		// build succeeded meanwhile.
		if (!(CurrentSelection == null) && (panelType == PanelType.BuildingUpgrade || panelType == PanelType.BuildingBuild))
		{
			if (CurrentSelection.Level > 0)
			{
				selectedPlatform.CreateVisualPrefab(CurrentSelection.BuildingPrefab, false);
			}
			else if (shouldNullPrefab)
			{
				selectedPlatform.UpdatePlatformPrefab = null;
			}
		}
	}

	private void UnsubscribeToPropertyChanged()
	{
		// Null checks are needed because DetermineWhichPropertiesToWatch assigns only some of
		// these fields, depending on the building.
		if (drivenCurrencyGenerationProperty != null)
		{
			drivenCurrencyGenerationProperty.PropertyChanged -= OnPropertyChanged;
		}
		if (drivenConstructionSpeedProperty != null)
		{
			drivenConstructionSpeedProperty.PropertyChanged -= OnPropertyChanged;
		}
		if (drivenTrapCapacityProperty != null)
		{
			drivenTrapCapacityProperty.PropertyChanged -= OnPropertyChanged;
		}
		InventoryCache inventoryCache = ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current);
		inventoryCache.InventoryUpdated -= HandleInventoryUpdate;
	}

	/// <summary>
	/// Accepts a GameClient.BuildingModelEntry, or a GameShared.Building that gets wrapped in a new
	/// entry from its DID and 0. Anything else is logged and leaves no selection, so RefreshUI does
	/// nothing. pType must hold a PanelType value.
	/// </summary>
	public void Initialize(object arg, object pType)
	{
		Log = LogManager.GetLogger<BuildingUpgradeManager>();
		GameClient.BuildingModelEntry buildingModelEntry = arg as GameClient.BuildingModelEntry;
		if (buildingModelEntry == null)
		{
			GameShared.Building building = arg as GameShared.Building;
			if (building == null)
			{
				Log.Error("Attempted to open BuildingUpgradeManager with an object that is not a building! object = {0}", arg);
				return;
			}
			buildingModelEntry = new GameClient.BuildingModelEntry(building.DID, 0);
		}
		this.instantFinishThreshold = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)DataID.GetOrCreate("FinishFreeSeconds")).Value;
		panelType = (PanelType)pType;
		// Subscribes before CurrentSelection is set. Change events in that window call RefreshUI,
		// which returns early while no selection exists.
		DetermineWhichPropertiesToWatch(buildingModelEntry);
		CurrentSelection = buildingModelEntry;
		InventoryCache inventoryCache = ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current);
		inventoryCache.InventoryUpdated += HandleInventoryUpdate;
	}

	/// <summary>
	/// Walls watch trap capacity, and other buildings with a currency multiplier watch that
	/// multiplier. Every building watches construction speed, which UpdateBuildTime reads.
	/// </summary>
	private void DetermineWhichPropertiesToWatch(GameClient.BuildingModelEntry model)
	{
		if (model.BuildingDID == ReservedDataID.Wall)
		{
			StartWatchingProperty(ref drivenTrapCapacityProperty, ReservedDataID.Driven_TrapCapacity);
		}
		else if (model.BuildingStaticData.CurrencyGenerationMultiplier != GameShared.DataID.Invalid)
		{
			StartWatchingProperty(ref drivenCurrencyGenerationProperty, model.BuildingStaticData.CurrencyGenerationMultiplier);
		}
		StartWatchingProperty(ref drivenConstructionSpeedProperty, ReservedDataID.Driven_ConstructionSpeed);
	}

	public GameClient.BuildingModelEntry CurrentSelection
	{
		get
		{
			return currentSelection;
		}
		set
		{
			SetProperty(ref currentSelection, value, "CurrentSelection");
			// Re-checks the destroy command's can-execute state for the new selection.
			ICommandExtensions.SafeUpdate(ShowDestroyConfirm);
		}
	}

	public BuildingSelectionService BuildingSelectionService
	{
		get
		{
			// Resolved once on first use and cached for later calls.
			if (buildingSelectionService == null)
			{
				buildingSelectionService = ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(ServiceProvider.Current);
			}
			return buildingSelectionService;
		}
	}

	private void OnEnable()
	{
		// Selecting the requirements tab also clears the stats and unlocks flags through the tab
		// setters, before RefreshUI fills the lists.
		RequirementsActive = true;
		RefreshUI();
		// Reset on every enable; only a successful build or instant build sets it false before
		// OnDisable.
		shouldNullPrefab = true;
		if (CurrentSelection != null)
		{
			if (panelType == PanelType.BuildingUpgrade || panelType == PanelType.BuildingBuild)
			{
				// The preview goes up before the buttons are re-evaluated, and only for build and
				// upgrade panels.
				ShowNextLevelPrefab();
				UpdateButtons();
			}
			if (UnlocksActive && !TroopIsUnlocked)
			{
				RequirementsActive = true;
			}
			// Camera UI hidden here is shown again in OnDisable.
			GameCameraDirector camera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
			camera.ToggleUIElements(false);
			SlideCamera();
		}
	}

	/// <summary>
	/// Runs SafeUpdate on each build and upgrade command so their enabled state follows the latest
	/// builder counts, requirements and costs.
	/// </summary>
	private void UpdateButtons()
	{
		ICommandExtensions.SafeUpdate(BuildBuildingCommand);
		ICommandExtensions.SafeUpdate(InstantBuildBuildingCommmand);
		ICommandExtensions.SafeUpdate(UpgradeBuildingCommand);
		ICommandExtensions.SafeUpdate(InstantUpgradeBuildingCommmand);
		ICommandExtensions.SafeUpdate(OpenConfirmInstantBuildCommand);
		ICommandExtensions.SafeUpdate(OpenConfirmInstantUpgradeCommand);
	}

	public bool ShowBuilderRequirement
	{
		get
		{
			return showBuilderRequirement;
		}
		set
		{
			// Buttons refresh only when the value actually changes, because the SetProperty result
			// gates the call.
			if (SetProperty(ref showBuilderRequirement, value, "ShowBuilderRequirement"))
			{
				UpdateButtons();
			}
		}
	}

	public bool BuilderHighlightRow
	{
		get
		{
			return builderHighlightRow;
		}
		set
		{
			SetProperty(ref builderHighlightRow, value, "BuilderHighlightRow");
		}
	}

	private void SlideCamera()
	{
		PlatformBase selectedPlatform = BuildingSelectionService.SelectedPlatform;
		GameCameraDirector camera = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
		// Focus and zoom apply only to built buildings; unbuilt ones keep the current view, but
		// the camera is locked in both cases.
		if (CurrentSelection.Level > 0)
		{
			camera.AnimationControl.UIFocusAndZoom(selectedPlatform.UICameraPosition, camera.ZoomControl.MinFreeZoom + selectedPlatform.FocusZoomAmount, -1f, true, null);
		}
		camera.LockCameraControl(CameraLockReason, true);
	}

	private void ShowNextLevelPrefab()
	{
		PlatformBase selectedPlatform = BuildingSelectionService.SelectedPlatform;
		// Falls back to the current prefab when no next-level prefab exists; either way it is
		// shown as a preview.
		if (CurrentSelection.NextLevelBuildingPrefab != null)
		{
			selectedPlatform.CreateVisualPrefab(CurrentSelection.NextLevelBuildingPrefab, true);
		}
		else
		{
			selectedPlatform.CreateVisualPrefab(CurrentSelection.BuildingPrefab, true);
		}
	}

	public ICommand ShowDestroyConfirm
	{
		get
		{
			if (showDestroyConfirm == null)
			{
				showDestroyConfirm = new RelayCommand(delegate
				{
					ShowDestroyDialog();
				}, delegate
				{
					return CanDestroySelectedBuilding();
				});
			}
			return showDestroyConfirm;
		}
	}

	private bool CanDestroySelectedBuilding()
	{
		return false;
	}

	private void ShowDestroyDialog()
	{
		// Queued with a show-then-hide transition, whereas OpenInfoPanel pushes onto the panel
		// stack.
		PanelOptions panelOptions = new PanelOptions();
		panelOptions.transitionType = PanelOptions.PanelTransitionType.ShowThenHide;
		panelOptions.panelType = PanelType.DestroyBuildingConfirm;
		panelOptions.animateHide = true;
		panelOptions.animateShow = true;
		PanelOptions options = panelOptions;
		ServiceProviderExtensions.GetRequiredService<PanelViewService>(ServiceProvider.Current).PanelViewQueue.EnqueuePanel(options);
	}

	private void RefreshUI()
	{
		// Covers a failed Initialize, or a property or inventory event arriving before a selection
		// exists.
		if (CurrentSelection == null)
		{
			return;
		}
		// Order matters: UpdateRequirements uses Level and fills Items, then UpdateInstantCost
		// needs Items and the RealBuildTime set by UpdateBuildTime, and UpdateButtons reads the
		// final lists and builder flag. These locals are the building's real level and the one
		// above it, which can differ from Level.
		int level = CurrentSelection.Level;
		int nextLevel = CurrentSelection.Level + 1;
		UpdateLevel(nextLevel, level);
		UpdateRequirements();
		UpdateProductionCapacityAndPower(level, nextLevel);
		UpdatePropertyMods(level);
		UpdateTroopUnlocks();
		UpdateBuildTime();
		UpdateInstantCost();
		UpdateShowBuilderReq();
		UpdateButtons();
	}

	/// <summary>
	/// Examples: an upgrade panel on a level 3 building shows Level 4, and a build panel on a level
	/// 0 building shows Level 1, which sets IsInitialBuild. An info panel on a level 3 building
	/// shows 3.
	/// </summary>
	private void UpdateLevel(int nextLevel, int currentLevel)
	{
		if (panelType == PanelType.BuildingUpgrade || panelType == PanelType.BuildingBuild)
		{
			Level = nextLevel;
		}
		else
		{
			Level = currentLevel;
		}
	}

	private void UpdateShowBuilderReq()
	{
		// With 2 builders busy and an expected maximum of 2, this is true, which also blocks every
		// non-instant build and upgrade.
		ShowBuilderRequirement = BuilderModel.Current.BuildersInProgress.Count >= BuilderModel.Current.ExpectedMaxBuilders;
	}

	private void UpdateRequirements()
	{
		try
		{
			BuildingReqList.Clear();
			// An entry with IID 0 on the external platform bag gets a limit row ahead of the level
			// rows.
			if (CurrentSelection.IID == 0L && CurrentSelection.BuildingStaticData.PlatformType == ReservedDataID.BuildingBagExternal)
			{
				BuildingRequirementEntry buildingRequirementEntry = new BuildingLimitRequirementEntry(CurrentSelection.BuildingDID);
				BuildingReqList.Add(buildingRequirementEntry);
			}
			// Each static requirement list is indexed by Level - 1, so Level 4 reads index 3. A
			// Level of 0, or one past the list's end, throws, and the catch below logs it with the
			// list only partly filled.
			for (int i = 0; i < CurrentSelection.BuildingStaticData.BuildingRequirements.Count; i++)
			{
				List<BuildingRequirement> list = CurrentSelection.BuildingStaticData.BuildingRequirements[i];
				BuildingRequirementEntry buildingRequirementEntry = new BuildingLevelRequirementEntry
				{
					BuildingReq = list[this.Level - 1],
					HighlightRow = (i % 2 == 0)
				};
				BuildingReqList.Add(buildingRequirementEntry);
			}
			// Continues the alternating row pattern after the building rows: with 3 entries the
			// builder row is not highlighted, and with 2 it is.
			BuilderHighlightRow = (this.BuildingReqList.Count % 2 == 0);
			ItemReqList.Clear();
			// A build panel shows Level 1 for an unbuilt building, so its costs come from level 0;
			// upgrade and info panels use Level as is.
			int costLevel = this.Level;
			if (panelType == PanelType.BuildingBuild)
			{
				costLevel--;
			}
			// Written to the field, not to the Items property, so no Items notification is raised.
			// UpdateInstantCost reads it afterwards.
			items = CurrentSelection.BuildingStaticData.GetUpgradeCostsForLevel(costLevel);
			for (int j = 0; j < items.Count; j++)
			{
				// The list was just cleared, so a fresh entry is added for each cost line.
				if (ItemReqList.Count <= j)
				{
					ItemReqList.Add(new ItemRequirementEntry());
				}
				ItemReqList[j].ItemReq = items[j];
				// Item row parity continues from the count of static building requirements: with 2
				// of them, the first item row is highlighted.
				ItemReqList[j].HighlightRow = ((j + CurrentSelection.BuildingStaticData.BuildingRequirements.Count) % 2 == 0);
			}
		}
		catch (Exception e)
		{
			Log.Warn("{0}", e);
		}
	}

	private void UpdateProductionCapacityAndPower(int currentLevel, int nextLevel)
	{
		try
		{
			// DisplayCapacity has no backing field, so its change is announced here on each
			// refresh.
			ItemProgression currencyProductionByLevel = CurrentSelection.BuildingStaticData.CurrencyProductionByLevel;
			RaisePropertyChanged("DisplayCapacity");
			ProgressionTable progressionTable = StaticDataProvider.Get<ProgressionTable>();
			// Capacity and NextCapacity keep their previous values for buildings without a
			// production progression.
			if (currencyProductionByLevel != null && currencyProductionByLevel.Progression != GameShared.DataID.Invalid)
			{
				int harvestCapacityHours = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.GameConstantHarvestCapacityHours).Value;
				GameShared.IProgression<long> progression = progressionTable.Get<long>(currencyProductionByLevel.Progression);
				// Progressions are indexed from zero, so level 3 reads index 2. The value is cast
				// to int, then multiplied by the harvest hours: 50 with 8 hours gives 400.
				Capacity = (int)progression.GetValue(currentLevel - 1) * harvestCapacityHours;
				NextCapacity = (int)progression.GetValue(nextLevel - 1) * harvestCapacityHours;
			}
			// Power is read for every building; any failure here is caught and logged like the
			// rest of the method.
			GameShared.IProgression<long> powerProgression = progressionTable.Get<long>(CurrentSelection.BuildingStaticData.Power);
			Power = (int)powerProgression.GetValue(currentLevel - 1);
			NextPower = (int)powerProgression.GetValue(nextLevel - 1);
		}
		catch (Exception e)
		{
			Log.Warn("{0}", e);
		}
	}

	/// <summary>
	/// Rebuilds the stats rows from the building's property modders, using index currentLevel - 1
	/// for the building's real level rather than Level.
	/// </summary>
	private void UpdatePropertyMods(int currentLevel)
	{
		try
		{
			Properties.Clear();
			PropertyModderTable propertyModderTable = StaticDataProvider.Get<PropertyModderTable>();
			PropertyModder propertyModder = propertyModderTable.Get(CurrentSelection.BuildingDID);
			if (propertyModder != null)
			{
				List<PropertyModderEntry> propMods = propertyModderTable.Get(CurrentSelection.BuildingDID).PropMods;
				for (int i = 0; i < propMods.Count; i++)
				{
					PropertyBuildingNextDifferential propertyBuildingNextDifferential = new PropertyBuildingNextDifferential();
					propertyBuildingNextDifferential.PropertyStaticData = StaticDataProvider.Get<PropertyTable>().Get(propMods[i].Property);
					propertyBuildingNextDifferential.SetToLevelAmount(propMods[i], currentLevel - 1);
					// When the capacity row is shown, even property rows are highlighted;
					// otherwise odd ones are.
					int highlightParity = DisplayCapacity ? 0 : 1;
					propertyBuildingNextDifferential.HighlightRow = (i % 2 == highlightParity);
					Properties.Add(propertyBuildingNextDifferential);
				}
			}
		}
		catch (Exception e)
		{
			Log.Warn("{0}", e);
		}
	}

	private void UpdateTroopUnlocks()
	{
		try
		{
			// Reset first so it stays false when nothing is trained, the name fails to parse or no
			// unit matches; TroopUnlocked keeps its old value in those cases.
			TroopIsUnlocked = false;
			if (!string.IsNullOrEmpty(CurrentSelection.BuildingStaticData.TroopTypeTrained))
			{
				string troopTypeTrained = CurrentSelection.BuildingStaticData.TroopTypeTrained;
				// Enum.Parse throws for a name that is not a CombatClass member, and the catch
				// logs it.
				CombatClass combatClass = (CombatClass)Enum.Parse(typeof(CombatClass), troopTypeTrained);
				TroopLookupService troopLookupService = ServiceProviderExtensions.GetRequiredService<TroopLookupService>(ServiceProvider.Current);
				IList<DataID> unitIDsForCombatClass = troopLookupService.GetUnitIDsForCombatClass(combatClass);
				for (int i = 0; i < unitIDsForCombatClass.Count; i++)
				{
					GameShared.Combat.ICombatUnit combatUnitForID = troopLookupService.GetCombatUnitForID(unitIDsForCombatClass[i]);
					// The first unit whose required building level equals Level wins; upgrading to
					// Level 4 shows the unit that requires level 4.
					if (Level == combatUnitForID.RequiredBuildingLevel)
					{
						TroopIsUnlocked = true;
						TroopUnlocked = combatUnitForID;
						break;
					}
				}
			}
		}
		catch (Exception e)
		{
			Log.Warn("{0}", e);
		}
	}

	private void UpdateBuildTime()
	{
		try
		{
			// Applies the construction-speed property to the base build time. If that static field
			// is still null, the access throws into the catch.
			RealBuildTime = PropertyModel.CalculateBuffReduceFormula(CurrentSelection.BuildTime, drivenConstructionSpeedProperty.PropertyValue);
		}
		catch (Exception e)
		{
			Log.Warn("exception while attempting to set build time\n{0}", e);
		}
	}

	private void UpdateInstantCost()
	{
		try
		{
			// Example: with a real build time of 600 and a threshold of 300, 300 seconds are
			// priced; with 200 it floors at 1. Items and those seconds both go to the gold
			// conversion.
			double seconds = Math.Max(1.0, RealBuildTime - (double)instantFinishThreshold);
			InstantCost = GoldConversionUtils.CalculateInstantCost(Items, seconds, 1);
		}
		catch (Exception e)
		{
			Log.Warn("exception while attempting to set build time\n{0}", e);
		}
	}

	public ICommand OpenInfoPanelCommand
	{
		get
		{
			if (openInfoPanelCommand == null)
			{
				openInfoPanelCommand = new RelayCommand(delegate
				{
					OpenInfoPanel();
				});
			}
			return openInfoPanelCommand;
		}
	}

	/// <summary>
	/// Pushed deferred onto the panel stack with the current selection as its init argument.
	/// </summary>
	private void OpenInfoPanel()
	{
		PanelOptions options = new PanelOptions
		{
			panelType = PanelType.BuildingProperties,
			ModelInitArg = CurrentSelection
		};
		ServiceProviderExtensions.GetRequiredService<PanelViewService>(ServiceProvider.Current).PanelViewStack.PushPanelDeferred(options);
	}

	public int Level
	{
		get
		{
			return level;
		}
		set
		{
			SetProperty(ref level, value, "Level");
			// Recomputed on every set, so IsInitialBuild is true exactly when Level is 1.
			IsInitialBuild = Level == 1;
		}
	}

	public int NextLevel
	{
		get
		{
			return nextLevel;
		}
		set
		{
			SetProperty(ref nextLevel, value, "NextLevel");
		}
	}

	public NotifyList<PropertyBuildingNextDifferential> Properties
	{
		get
		{
			return properties;
		}
		set
		{
			SetProperty(ref properties, value, "Properties");
		}
	}

	public bool TroopIsUnlocked
	{
		get
		{
			return troopIsUnlocked;
		}
		set
		{
			SetProperty(ref troopIsUnlocked, value, "TroopIsUnlocked");
		}
	}

	public GameShared.Combat.ICombatUnit TroopUnlocked
	{
		get
		{
			return troopUnlocked;
		}
		set
		{
			SetProperty(ref troopUnlocked, value, "TroopUnlocked");
		}
	}

	public int Power
	{
		get
		{
			return power;
		}
		set
		{
			SetProperty(ref power, value, "Power");
		}
	}

	public int NextPower
	{
		get
		{
			return nextPower;
		}
		set
		{
			SetProperty(ref nextPower, value, "NextPower");
		}
	}

	/// <summary>
	/// True when the building has a currency generation multiplier; it reads CurrentSelection, so
	/// it needs a selection to exist.
	/// </summary>
	public bool DisplayCapacity
	{
		get
		{
			return CurrentSelection.BuildingStaticData.CurrencyGenerationMultiplier != GameShared.DataID.Invalid;
		}
	}

	public int Capacity
	{
		get
		{
			return capacity;
		}
		set
		{
			SetProperty(ref capacity, value, "Capacity");
		}
	}

	public int NextCapacity
	{
		get
		{
			return nextCapacity;
		}
		set
		{
			SetProperty(ref nextCapacity, value, "NextCapacity");
		}
	}

	public bool IsInitialBuild
	{
		get
		{
			return isInitialBuild;
		}
		set
		{
			SetProperty(ref isInitialBuild, value, "IsInitialBuild");
		}
	}

	public int BuildTime
	{
		get
		{
			return buildTime;
		}
		private set
		{
			SetProperty(ref buildTime, value, "BuildTime");
		}
	}

	/// <summary>
	/// The double is kept for the instant cost formula. BuildTime gets the truncated int (125.8
	/// becomes 125), and only BuildTime raises a change notification.
	/// </summary>
	public double RealBuildTime
	{
		get
		{
			return realBuildTime;
		}
		private set
		{
			realBuildTime = value;
			BuildTime = (int)value;
		}
	}

	public long InstantCost
	{
		get
		{
			return instantCost;
		}
		set
		{
			SetProperty(ref instantCost, value, "InstantCost");
		}
	}

	public List<ItemQuantity> Items
	{
		get
		{
			return items;
		}
		set
		{
			SetProperty(ref items, value, "Items");
		}
	}

	public bool RequirementsActive
	{
		get
		{
			return requirementsActive;
		}
		set
		{
			// Analytics fire only on an actual change. Setting one tab true sets the other two
			// false, and those false sets don't cascade, so the recursion stops after one level.
			if (SetProperty(ref requirementsActive, value, "RequirementsActive"))
			{
				AnalyticEventUtils.UIPanelOpen(panelType, panelType, "RequirementsActive");
			}
			if (RequirementsActive)
			{
				StatsActive = false;
				UnlocksActive = false;
			}
		}
	}

	public bool StatsActive
	{
		get
		{
			return statsActive;
		}
		set
		{
			if (SetProperty(ref statsActive, value, "StatsActive"))
			{
				AnalyticEventUtils.UIPanelOpen(panelType, panelType, "StatsActive");
			}
			// Same exclusivity rule as the requirements tab.
			if (StatsActive)
			{
				RequirementsActive = false;
				UnlocksActive = false;
			}
		}
	}

	public bool UnlocksActive
	{
		get
		{
			return unlocksActive;
		}
		set
		{
			if (SetProperty(ref unlocksActive, value, "UnlocksActive"))
			{
				AnalyticEventUtils.UIPanelOpen(panelType, panelType, "UnlocksActive");
			}
			// Same exclusivity rule as the requirements tab.
			if (UnlocksActive)
			{
				RequirementsActive = false;
				StatsActive = false;
			}
		}
	}

	public ICommand SelectRequirementsTabCommand
	{
		get
		{
			if (selectRequirementsTabCommand == null)
			{
				selectRequirementsTabCommand = new RelayCommand(delegate
				{
					RequirementsActive = true;
				});
			}
			return selectRequirementsTabCommand;
		}
	}

	public ICommand SelectStatsTabCommand
	{
		get
		{
			if (selectStatsTabCommand == null)
			{
				selectStatsTabCommand = new RelayCommand(delegate
				{
					StatsActive = true;
				});
			}
			return selectStatsTabCommand;
		}
	}

	public ICommand SelectUnlocksTabCommand
	{
		get
		{
			if (selectUnlocksTabCommand == null)
			{
				selectUnlocksTabCommand = new RelayCommand(delegate
				{
					UnlocksActive = true;
				});
			}
			return selectUnlocksTabCommand;
		}
	}

	public NotifyList<BuildingRequirementEntry> BuildingReqList
	{
		get
		{
			return buildingReqList;
		}
		set
		{
			SetProperty(ref buildingReqList, value, "BuildingReqList");
		}
	}

	public NotifyList<ItemRequirementEntry> ItemReqList
	{
		get
		{
			return itemReqList;
		}
		set
		{
			SetProperty(ref itemReqList, value, "ItemReqList");
		}
	}

	public ICommand OpenConfirmInstantBuildCommand
	{
		get
		{
			if (openConfirmInstantBuildCommand == null)
			{
				openConfirmInstantBuildCommand = new RelayCommand(delegate
				{
					OpenConfirmInstant(InstantBuildBuildingCommmand);
				}, delegate
				{
					// Instant build needs the castle level and the building requirements, but not
					// a free builder or the item costs.
					return CanStartBuilding(true) && CanInstantUpgradeBuilding();
				});
			}
			return openConfirmInstantBuildCommand;
		}
	}

	public ICommand OpenConfirmInstantUpgradeCommand
	{
		get
		{
			if (openConfirmInstantUpgradeCommand == null)
			{
				openConfirmInstantUpgradeCommand = new RelayCommand(delegate
				{
					OpenConfirmInstant(InstantUpgradeBuildingCommmand);
				}, delegate
				{
					// Instant upgrade checks only the building requirements, not builders or item
					// costs.
					return CanInstantUpgradeBuilding();
				});
			}
			return openConfirmInstantUpgradeCommand;
		}
	}

	/// <summary>
	/// The gold-spend dialog runs the given command on acceptance, and its body shows InstantCost
	/// from the last refresh.
	/// </summary>
	private void OpenConfirmInstant(ICommand confirmCommand)
	{
		string title = LocalizationService.Current.Get(CurrentSelection.BuildingStaticData.Name);
		string body = string.Format(LocalizationService.Current.Get("GOLDSPEND_BUILDTHIS"), InstantCost);
		DialogUtils.ConfirmGoldSpendDialog(title, body, confirmCommand, null);
	}

	public ICommand InstantUpgradeBuildingCommmand
	{
		get
		{
			if (instantUpgradeBuildingCommand == null)
			{
				// Instant path: checks gold and skips the builder upsell in StartUpgrade.
				instantUpgradeBuildingCommand = new PromiseCommand((object arg) => StartUpgrade(true), delegate
				{
					return CanInstantUpgradeBuilding();
				});
			}
			return instantUpgradeBuildingCommand;
		}
	}

	public ICommand UpgradeBuildingCommand
	{
		get
		{
			if (upgradeBuildingCommand == null)
			{
				upgradeBuildingCommand = new PromiseCommand((object arg) => StartUpgrade(false), delegate
				{
					return CanUpgradeBuilding();
				});
			}
			return upgradeBuildingCommand;
		}
	}

	/// <summary>
	/// Returns false only when a builder has time for BuildTime, which lets the caller proceed.
	/// Otherwise it shows one offer, in order: free finish, renew time if builders are idle, buy a
	/// builder, or a speedup timer. It then returns true so the caller stops, and a confirmed
	/// dialog reruns StartUpgrade or StartBuilding. Exceptions are logged and still return true.
	/// </summary>
	private bool TryUpsellBuilder(bool upgrade = false, bool isInstant = false)
	{
		try
		{
			if (BuilderModel.Current.CheckBuildersForAvailableTime(BuildTime))
			{
				return false;
			}
			BuilderModelEntry builderClosestToFinishTime = BuilderModel.Current.GetBuilderClosestToFinishTime();
			// Owned builders minus busy ones: owning 3 with 2 in progress leaves 1 idle.
			int idleBuilders = BuilderModel.Current.NumBuildersOwned - BuilderModel.Current.BuildersInProgress.Count;
			if (builderClosestToFinishTime != null && builderClosestToFinishTime.InstantFinish)
			{
				BuilderModel.Current.FreeFinishDialogDeferred().Then(TaskScheduler, delegate(bool confirmed)
				{
					if (confirmed)
					{
						if (upgrade)
						{
							StartUpgrade(isInstant);
						}
						else
						{
							StartBuilding();
						}
					}
				}).Catch(delegate(Exception ex)
				{
					Log.Warn("Exception with free finish dialog in buildingUpgradeManager\n{0}", ex);
				});
			}
			else if (idleBuilders > 0)
			{
				BuilderModel.Current.RenewBuilderTimeDialogDeferred().Then(delegate(bool confirmed)
				{
					if (confirmed)
					{
						if (upgrade)
						{
							StartUpgrade(isInstant);
						}
						else
						{
							StartBuilding();
						}
					}
				}).Catch(delegate(Exception ex)
				{
					Log.Warn("Exception with renew builder dialog in buildingUpgradeManager\n{0}", ex);
				});
			}
			else if (BuilderModel.Current.CanAddBuilder)
			{
				BuilderModel.Current.PurchaseBuilderDialogDeferred().Then(delegate(bool confirmed)
				{
					if (confirmed)
					{
						if (upgrade)
						{
							StartUpgrade(isInstant);
						}
						else
						{
							StartBuilding();
						}
					}
				}).Catch(delegate(Exception ex)
				{
					Log.Warn("Exception with purchase builder dialog in buildingUpgradeManager\n{0}", ex);
				});
			}
			else
			{
				BuilderModel.Current.SpeedupTimerDialog();
			}
		}
		catch (Exception e)
		{
			Log.Warn("exception while attempting to upsell building\n{0}", e);
		}
		return true;
	}

	private IPromise StartUpgrade(bool isInstant)
	{
		// Instant upgrades skip the builder check and return null when gold is short. Timed ones
		// return a completed promise when an upsell dialog takes over, so no request is sent.
		if (isInstant)
		{
			if (!PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, InstantCost))
			{
				return null;
			}
		}
		else if (TryUpsellBuilder(true, isInstant))
		{
			return Promise.FromSuccess();
		}
		// Captured before the request, so the continuations keep these values after the Always
		// step clears the selection.
		long buildingID = CurrentSelection.IID;
		DataID bag = BuildingSelectionService.SelectedPlatformType;
		BuildingService buildingService = ServiceProviderExtensions.GetRequiredService<BuildingService>(ServiceProvider.Current);
		return buildingService.UpgradeDeferred(buildingID, isInstant).Then(TaskScheduler, delegate(InventoryResponse inventoryResponse)
		{
			// Analytics record gold spent only for instant upgrades and 0 otherwise.
			long instantCost = 0L;
			if (isInstant)
			{
				instantCost = InstantCost;
			}
			AnalyticEventUtils.BuildingConstructionUpgrade(bag, buildingID, instantCost, Level, inventoryResponse);
			ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current).UpdateInventory(inventoryResponse);
			// The completion notification is scheduled only for timed upgrades; a scheduling error
			// is logged without failing the promise.
			if (!isInstant && NotificationService.Current.IsSupported)
			{
				try
				{
					NotificationService.Current.LocalCoordinator.Schedule(new BuildingCompletePushNotification(buildingID));
				}
				catch (Exception ex)
				{
					Log.Error("Failed to schedule local push notification, Error: [{0}]", ex);
				}
			}
		}).Catch(delegate(Exception ex)
		{
			Log.Error("Failed to upgrade building [{0}]! \n{1}", buildingID, ex);
			CommonErrorHandler.Handle(ex);
		}).Always(delegate
		{
			// Runs on both success and failure, closing all panels and clearing the selection.
			PanelViewService.Current.PanelViewStack.ClearPanels();
			BuildingSelectionService.Current.ClearSelection();
		});
	}

	private bool CanUpgradeBuilding()
	{
		// A timed upgrade needs a free builder slot, every building requirement met and every item
		// cost met.
		if (BuilderModel.Current.BuildersInProgress.Count >= BuilderModel.Current.ExpectedMaxBuilders)
		{
			return false;
		}
		for (int i = 0; i < BuildingReqList.Count; i++)
		{
			if (!BuildingReqList[i].IsMet)
			{
				return false;
			}
		}
		for (int j = 0; j < ItemReqList.Count; j++)
		{
			if (!ItemReqList[j].IsMet)
			{
				return false;
			}
		}
		return true;
	}

	private bool CanInstantUpgradeBuilding()
	{
		for (int i = 0; i < BuildingReqList.Count; i++)
		{
			if (!BuildingReqList[i].IsMet)
			{
				return false;
			}
		}
		return true;
	}

	public ICommand BuildBuildingCommand
	{
		get
		{
			if (buildBuildingCommand == null)
			{
				buildBuildingCommand = new PromiseCommand((object arg) => StartBuilding(), delegate
				{
					return CanStartBuilding(false) && CanUpgradeBuilding();
				});
			}
			return buildBuildingCommand;
		}
	}

	public bool CanStartBuilding(bool isInstant)
	{
		// The castle-level gate applies to both paths; the builder cap applies only to non-instant
		// builds.
		if (CurrentSelection.BuildingStaticData.InitialRequiredCastleLevel > ServiceProviderExtensions.GetRequiredService<BuildingModel>(ServiceProvider.Current).CurrentCastleLevel)
		{
			return false;
		}
		if (!isInstant && BuilderModel.Current.BuildersInProgress.Count >= BuilderModel.Current.ExpectedMaxBuilders)
		{
			return false;
		}
		return true;
	}

	public IPromise StartBuilding()
	{
		// If an upsell dialog takes over, the returned success promise means no create request was
		// sent.
		if (TryUpsellBuilder())
		{
			return Promise.FromSuccess();
		}
		DataID bag = BuildingSelectionService.SelectedPlatformType;
		int slot = (int)BuildingSelectionService.SelectedPlatformSlot;
		DataID buildingType = CurrentSelection.BuildingDID;
		BuildingService buildingService = ServiceProviderExtensions.GetRequiredService<BuildingService>(ServiceProvider.Current);
		return buildingService.CreateDeferred(buildingType, slot, false).Then(TaskScheduler, delegate(InventoryResponse inventoryResponse)
		{
			InventoryCache inventoryCache = ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current);
			inventoryCache.UpdateInventory(inventoryResponse);
			if (NotificationService.Current.IsSupported)
			{
				// If the slot's entry has no production model yet, it is initialized from the
				// first item in the response bag named after the platform type, before its IID
				// goes into the notification.
				GameClient.BuildingModelEntry buildingEntry = BuildingModel.Current.GetOrCreateBuildingEntryFromSlot(slot);
				if (buildingEntry.ProductionModel == null)
				{
					PlayerModel playerModel = ServiceProviderExtensions.GetRequiredService<PlayerModel>(ServiceProvider.Current);
					Guid playerId = playerModel.MyPlayer.PlayerId;
					List<InventoryItem> responseBag = inventoryResponse.GetBag(playerId, bag.Name);
					InventoryItem inventoryItem = (responseBag == null || responseBag.Count <= 0) ? null : responseBag[0];
					if (inventoryItem != null)
					{
						buildingEntry.InitializeFromInventoryItem(inventoryItem);
					}
				}
				try
				{
					NotificationService.Current.LocalCoordinator.Schedule(new BuildingCompletePushNotification(buildingEntry.IID));
				}
				catch (Exception ex)
				{
					Log.Error("Failed to schedule local push notification, Error: [{0}]", ex);
				}
			}
			long instantCost = 0L;
			// Timed builds record 0 gold spent, and the slot is clamped to at least 0 for
			// analytics.
			AnalyticEventUtils.BuildingConstructionCreate(bag, Mathf.Max(0, slot), instantCost, Level, inventoryResponse);
			// Marks the build done so OnDisable no longer clears the platform prefab.
			shouldNullPrefab = false;
		}).Catch(delegate(Exception ex)
		{
			Log.Error("Failed to build building [{0}] into slot [{1}]! \n{2}", buildingType, slot, ex);
			CommonErrorHandler.Handle(ex);
		}).Always(delegate
		{
			ServiceProviderExtensions.GetRequiredService<PanelViewService>(ServiceProvider.Current).PanelViewStack.ClearPanels();
			ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(ServiceProvider.Current).ClearSelection();
		});
	}

	public ICommand InstantBuildBuildingCommmand
	{
		get
		{
			if (instantBuildBuildingCommmand == null)
			{
				instantBuildBuildingCommmand = new PromiseCommand((object arg) => InstantBuildBuilding(), delegate
				{
					return CanStartBuilding(true) && CanInstantUpgradeBuilding();
				});
			}
			return instantBuildBuildingCommmand;
		}
	}

	private IPromise InstantBuildBuilding()
	{
		// Returns null when gold is short; instant builds never go through the builder upsell.
		if (!PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, InstantCost))
		{
			return null;
		}
		DataID bag = BuildingSelectionService.SelectedPlatformType;
		int slot = (int)BuildingSelectionService.SelectedPlatformSlot;
		DataID buildingType = CurrentSelection.BuildingDID;
		BuildingService buildingService = ServiceProviderExtensions.GetRequiredService<BuildingService>(ServiceProvider.Current);
		return buildingService.CreateInstantDeferred(buildingType, slot, true).Then(TaskScheduler, delegate(InventoryResponse inventoryResponse)
		{
			InventoryCache inventoryCache = ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current);
			inventoryCache.UpdateInventory(inventoryResponse);
			// Records InstantCost as gold spent, unlike the timed build.
			AnalyticEventUtils.BuildingConstructionCreate(bag, Mathf.Max(0, slot), InstantCost, Level, inventoryResponse);
			shouldNullPrefab = false;
		}).Catch(delegate(Exception ex)
		{
			Log.Error("Failed to build building [{0}] into slot [{1}]! Error: [{2}]", buildingType, slot, ex);
			CommonErrorHandler.Handle(ex);
		}).Always(delegate
		{
			ServiceProviderExtensions.GetRequiredService<PanelViewService>(ServiceProvider.Current).PanelViewStack.ClearPanels();
			ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(ServiceProvider.Current).ClearSelection();
		});
	}

	public ICommand DemolishBuildingCommand
	{
		get
		{
			if (demolishBuildingCommand == null)
			{
				demolishBuildingCommand = new RelayCommand(delegate
				{
					DemolishBuildingConfirm();
				}, delegate
				{
					return CanDemolishBuilding();
				});
			}
			return demolishBuildingCommand;
		}
	}

	/// <summary>
	/// The confirm dialog calls DemolishBuilding only when accepted.
	/// </summary>
	private void DemolishBuildingConfirm()
	{
		string title = string.Format(LocalizationService.Current.Get("CONFIRM_DEMOLISH_BUILDING_2"), LocalizationService.Current.Get(CurrentSelection.BuildingStaticData.Name));
		string buttonText = LocalizationService.Current.Get("DEMOLISH");
		string buttonText2 = LocalizationService.Current.Get("ACCEPT_TEXT");
		DialogUtils.ConfirmDialog(title, null, null, buttonText, buttonText2, null, null, delegate
		{
			DemolishBuilding();
		}, null, PanelType.ConfirmDialog);
	}

	private IPromise DemolishBuilding()
	{
		BuildingService buildingService = ServiceProviderExtensions.GetRequiredService<BuildingService>(ServiceProvider.Current);
		return buildingService.DemolishDeferred(CurrentSelection.IID).Then(TaskScheduler, delegate(InventoryResponse inventoryResponse)
		{
			// Reads the Power progression at the current level and shows it with the building name
			// in a notification after the inventory update.
			long xpAmount = CurrentSelection.BuildingStaticData.GetProgressionValueForBuildingLevel<long>(CurrentSelection.BuildingStaticData.Power, CurrentSelection.Level);
			string buildingName = CurrentSelection.BuildingStaticData.Name;
			CurrentSelection.CreateParticles(DemolishBuildingEffectsAssetName);
			ServiceProviderExtensions.GetRequiredService<InventoryCache>(ServiceProvider.Current).UpdateInventory(inventoryResponse);
			PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new BuildingNotificationModel(xpAmount, buildingName));
		}).Catch(delegate(Exception ex)
		{
			// The log includes the selected platform slot along with the building's IID.
			Log.Error("Failed to demolish building [{0}] into slot [{1}]! Error: [{2}]", CurrentSelection.IID, (int)BuildingSelectionService.SelectedPlatformSlot, ex);
			CommonErrorHandler.Handle(ex);
		}).Always(delegate
		{
			ServiceProviderExtensions.GetRequiredService<PanelViewService>(ServiceProvider.Current).PanelViewStack.ClearPanels();
			ServiceProviderExtensions.GetRequiredService<BuildingSelectionService>(ServiceProvider.Current).ClearSelection();
		});
	}

	private bool CanDemolishBuilding()
	{
		// A building that is mid-upgrade cannot be demolished.
		return !CurrentSelection.IsUpgrading;
	}
}
