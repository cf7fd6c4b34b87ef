/*
 * Drives a troop or trap training panel: choosing a combat class builds a list of training
 * entries, a position in that list picks the focused unit, and the focused unit plus the training
 * count yield the per-currency costs, the training time and an instant gold cost. Buff and
 * capacity values come from property model entries that are subscribed on enable and unsubscribed
 * on destroy, and they are cached so time calculations don't query the model each time. Changes to
 * position, count or buffs cascade through setters that recompute time, then instant cost, then
 * raise notifications for the currency costs and refresh the two training commands. Training is
 * sent to the troop service either normally or instantly for gold. An optional target selector,
 * supplied through Initialize and cleared on disable, can override which unit is focused and how
 * many are queued.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Assets.Scripts.UI.Troop;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using GameShared.Combat;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using TroopServiceClient;

// Marked as public so that http://en.wikipedia.org/wiki/Dependency_injection can be performed on it.
public class TroopTrainingManager : NotificationMonoBehaviour, IInitializable
{
    #region Private properties

    private ITargetSelector targetSelector;
    private BuildingSelectionService selectionService;
    /// <summary>
    /// Index into TroopList, whose entry 0 is the unit with the highest required building level,
    /// because the list is built in reverse of troopDIDList.
    /// </summary>
    private int currentPosition = 0;
    private ICombatUnit focusTroop;
    private TroopDef focusTroopDef;
    private string trainText;
    private string trainNowText;
    private int trainingCount = 1;
    private int trainingTime;
    private double realTrainingTime;
    private long instantCost;
    /// <summary>
    /// Starts as a value outside the named classes so that the first assignment through the
    /// CombatClass setter counts as a change and builds the troop list.
    /// </summary>
    private CombatClass combatClass = (CombatClass)(-1);
    private bool isFocusTroopLocked;
    private TroopEntry focusTroopEntry;
    private int focusTroopCount;
    private bool trapAmountIsValid;
    private double trapCapacity;
    private System.Collections.Generic.List<Assets.Scripts.UI.Troop.TroopTrainingEntry> troopList = new System.Collections.Generic.List<Assets.Scripts.UI.Troop.TroopTrainingEntry>();
    /// <summary>
    /// Unit IDs in ascending order of required building level, the reverse of TroopList's order;
    /// SetFocusTargetFromTargetSelector converts between the two orders.
    /// </summary>
    private System.Collections.Generic.List<DataID> troopDIDList = new System.Collections.Generic.List<DataID>();

    private System.Collections.Generic.List<ItemQuantity> costs = new System.Collections.Generic.List<ItemQuantity>();

    protected PropertyModelEntry maxTrainingCountProperty;
    /// <summary>
    /// Ceiling for TrainingCount; UpdateMaxTrainingCount replaces it with the building's capacity
    /// entry, or with the constant below when no entry is set.
    /// </summary>
    protected int maxTrainingCount = 100;
    protected PropertyModelEntry drivenTrainingSpeedBuff;
    protected PropertyModelEntry drivenTrapSpeedBuff;
    protected PropertyModelEntry drivenTrapCapacity;

    /// <summary>
    /// Copies of the driven buff values so CalculateTrainingTime can run without reading the
    /// property model; UpdateCachedPropertyValues refreshes them.
    /// </summary>
    private double cachedTrapSpeedBuff;
    private double cachedTrainingSpeedBuff;
    private ICommand incrementTrainingCountCommand;
    private ICommand decrementTrainingCountCommand;
    private ICommand trainNowCommand;
    private ICommand trainCommand;
    private ICommand openConfirmTrainNowCommand;
    protected const int maxTrainingSizeTEMP = 100;

    #endregion

    #region Public methods / properties

    #region Service Providers
    /// <summary>
    /// Resolved from the service provider on every access rather than stored.
    /// </summary>
    private TroopLookupService troopLookupService { get { return ServiceProvider.Current.GetRequiredService<TroopLookupService>(); } }
    #endregion

    public int CurrentPosition
    {
        get
        {
            return currentPosition;
        }
        set
        {
            // The index is stored and announced even when it is out of range, but only an in-range
            // index changes the focus.
            SetProperty(ref currentPosition, value);
            // A negative or out-of-range position leaves the current focus untouched.
            if (CurrentPosition < 0 || CurrentPosition >= TroopList.Count)
                return;

            FocusTroop = TroopList[CurrentPosition].CombatUnit;
            // Clearing through the property announces the reset; TryGet then writes the looked-up
            // definition straight into the field, so a second notification is raised only when the
            // lookup succeeds.
            FocusTroopDef = null;
            if(GameShared.StaticDataProvider.Get<TroopTable>().TryGet(FocusTroop.DID, out focusTroopDef))
                RaisePropertyChanged("FocusTroopDef");

            int newValue;
            // A selector that supplies a count wins; otherwise the count is reset to the current
            // maximum, which the TrainingCount setter then clamps.
            if (targetSelector != null && targetSelector.GetTargetValue(out newValue))
                TrainingCount = newValue;
            else
                TrainingCount = MaxTrainingCount;
        }
    }

    public ICombatUnit FocusTroop
    {
        get { return focusTroop; }
        set { SetProperty(ref focusTroop, value, "FocusTroop", OnFocusTroopChanged); }
    }

    /// <summary>
    /// Runs when the focused unit changes and rebuilds everything derived from it. Costs and
    /// RealTrainingTime are set before InstantCost because the instant cost is computed from both;
    /// the commands are refreshed last so their can-execute checks see the new values.
    /// </summary>
    private void OnFocusTroopChanged(ICombatUnit oldValue, ICombatUnit newValue)
    {
        Costs = newValue.TrainingCosts;
        RealTrainingTime = CalculateTrainingTime(newValue.TrainingTime);
        
        var selectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
        // A unit is locked when it needs a higher building level than the selected building has,
        // e.g. required level 5 against a level 4 building.
        IsFocusTroopLocked = newValue.RequiredBuildingLevel > selectionService.SelectedBuilding.Level;
        
        ArmyModel armyModel = ServiceProvider.Current.GetRequiredService<ArmyModel>();

        UpdateFocusTroopCount();
        // Gets or creates the army bag entry for this unit with a starting quantity of 0, so the
        // panel always has an entry to bind to.
        FocusTroopEntry = armyModel.ArmyBag.GetOrCreateTroopEntry(newValue.DID, 0);
        InstantCost = GoldConversionUtils.CalculateInstantCost(Costs, RealTrainingTime, TrainingCount);
        TrainCommand.SafeUpdate();
        TrainNowCommand.SafeUpdate();
    }

    public TroopDef FocusTroopDef
    {
        get { return focusTroopDef; }
        set { SetProperty(ref focusTroopDef, value); }
    }

    public string TroopType
    {
        // Null or empty strings are ignored; an unparsable name is logged and falls back to
        // CombatClass.Invalid, which still goes through the CombatClass setter.
        set
        {
            if (string.IsNullOrEmpty(value))
                return;

            CombatClass newValue = CombatClass.Invalid;

            try
            {
                newValue = (CombatClass) Enum.Parse(typeof(CombatClass), value);
            }
            catch
            {
                Log.Warn("Invalid combat class provided to the troop train manager");
            }

            CombatClass = newValue;
        }
    }

    public CombatClass CombatClass
    {
        get { return combatClass; }
        set
        {
            // SetProperty returns true only when the class actually changes: a new class rebuilds
            // the whole list, while reassigning the same class only refreshes the existing
            // entries.
            if (SetProperty(ref combatClass, value))
            {
                HandleSetupNewCombatClass(value);
            }
            else
            {
                RefreshAllTroopTrainingEntries();
            }
        }
    }

    private void RefreshAllTroopTrainingEntries()
    {
        foreach (TroopTrainingEntry troopTrainingEntry  in TroopList)
        {
            troopTrainingEntry.UpdateDrivenProperties();
        }
    }

    /// <summary>
    /// Rebuilds TroopList for the given class, focuses the highest unlocked unit and rebinds the
    /// maximum training count to the selected building's capacity entry.
    /// </summary>
    private void HandleSetupNewCombatClass(CombatClass value)
    {
        TroopList.Clear();
        // Sorting by required building level puts the lowest-level unit first in troopDIDList.
        troopDIDList = troopLookupService.GetUnitIDsForCombatClass(CombatClass) 
            .OrderBy(x=> troopLookupService.GetRequiredBuildingLevelForUnitID(x)).ToList();
        for(int i = 0; i < troopDIDList.Count; i++)
        {
            int tier = troopDIDList.Count - i - 1; // Uselful for troops > 10, which should still be sorted by troop type
            TroopTrainingEntry trainingEntry = new TroopTrainingEntry(troopDIDList[i], tier, this);

            // Inserting at the front reverses the order. For IDs A, B, C at levels 1, 3 and 5, the
            // tiers are 2, 1 and 0 and TroopList ends up as C, B, A.
            TroopList.Insert(0, trainingEntry);
        }
       
        // Focusing happens before the maximum is refreshed below, so the count chosen here is
        // replaced once UpdateMaxTrainingCount runs.
        CurrentPosition = GetHighestUnlockedTroopPosition(CombatClass);

        

        // Detaches the handler from the previous building's entry so changes there no longer reset
        // this panel's count.
        if (maxTrainingCountProperty != null)
            maxTrainingCountProperty.PropertyChanged -= UpdateMaxTrainingCount;

        DataID buildingDID = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.BuildingDID;
        
        DataID maxTrainingCalculation = GameShared.StaticDataProvider.Get<BuildingTable>().Get(buildingDID).TroopTrainingCapacityCalculation;
        maxTrainingCountProperty = ServiceProvider.Current.GetRequiredService<PropertyModel>().GetPropertyModelEntry(maxTrainingCalculation);

        maxTrainingCountProperty.PropertyChanged += UpdateMaxTrainingCount;
        // Applies the new maximum right away and resets TrainingCount to it.
        UpdateMaxTrainingCount();
        
    }

    public string TrainText
    {
        get { return trainText; }
        set { SetProperty(ref trainText, value); }
    }

    public string TrainNowText
    {
        get { return trainNowText; }
        set { SetProperty(ref trainNowText, value); }
    }

    public System.Collections.Generic.List<Assets.Scripts.UI.Troop.TroopTrainingEntry> TroopList
    {
        get { return troopList; }
        set { SetProperty(ref troopList, value); }
    }

    public int TrainingCount
    {
        get { return trainingCount; }
        set
        {
            // An out-of-range value is stored first and then clamped to 1..MaxTrainingCount. With
            // a maximum of 50, setting 60 stores 60 and then 50; decrementing from 1 stores 0 and
            // then 1. Because the stored value differs from the clamped one, the recalculation
            // below runs whenever clamping happened.
            int checkedValue = value;
            if (checkedValue > MaxTrainingCount || checkedValue < 1)
            {
                SetProperty(ref trainingCount, checkedValue);
                checkedValue = UnityEngine.Mathf.Clamp(TrainingCount, 1, MaxTrainingCount);
            }

            
         
            // SetProperty will return whether or not the value it is applying to the property is different than what is currently in it.
            if (SetProperty(ref trainingCount, checkedValue))
            {
                // Time depends on the count, and instant cost on the time, so the order of these
                // steps matters; trap validity and the per-currency costs also scale with the
                // count.
                RealTrainingTime = CalculateTrainingTime(FocusTroop.TrainingTime);
                InstantCost = GoldConversionUtils.CalculateInstantCost(Costs, RealTrainingTime, TrainingCount);
                RefreshTrapAmountValid();
                RaiseCurrencyChanges();
            }
        }
    }

    private void RefreshTrapAmountValid()
    {
        // Existing traps plus the queued count must fit the capacity; for example 40 traps plus 20
        // queued against a capacity of 50 is invalid.
        TrapAmountIsValid = ServiceProvider.Current.GetRequiredService<ArmyModel>().TrapBag.TroopCount + TrainingCount <= TrapCapacity;
        TrainCommand.SafeUpdate();
        TrainNowCommand.SafeUpdate();
    }

    public bool TrapAmountIsValid
    {
        get
        {
            // The stored flag only matters for traps; every other class reports true, so capacity
            // never blocks ordinary troops.
            if (FocusTroop.CombatClass == CombatClass.Trap)
                return trapAmountIsValid;
            return true;
        }
        set
        {
            SetProperty(ref trapAmountIsValid, value);
        }
    }

    private double CalculateTrainingTime(int baseTime)
    {
        // The base time is multiplied by the count before any buff is applied; for example 10
        // units at 30 each gives 300, which is then reduced by the cached trap or training speed
        // buff.
        var trainingTimeBeforeAdjustment = TrainingCount*baseTime;
        
        // Revisit this in the future, may be better to specify the time reduction buff in data, rather than hardcode
        if (FocusTroop.CombatClass == CombatClass.Trap)
        {
            return PropertyModel.CalculateBuffReduceFormula(trainingTimeBeforeAdjustment, cachedTrapSpeedBuff);
        }

        return PropertyModel.CalculateBuffReduceFormula(trainingTimeBeforeAdjustment, cachedTrainingSpeedBuff);
    }

    /// <summary>
    /// Optional parameters let this serve both as a PropertyChanged handler and as a direct call.
    /// </summary>
    protected void UpdateMaxTrainingCount(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (maxTrainingCountProperty == null)
        {
            MaxTrainingCount = TroopTrainingManager.maxTrainingSizeTEMP;
        }
        else
        {
            // The property value is cast to int, so any fractional part is dropped.
            MaxTrainingCount = (int)maxTrainingCountProperty.PropertyValue;
        }

        // Every change of the maximum resets the count to the new maximum, not just clamps it.
        TrainingCount = MaxTrainingCount;
    }

    public int MaxTrainingCount
    {
        get { return maxTrainingCount; }
        set { SetProperty(ref maxTrainingCount, value); }
    }

    public int TrainingTime
    {
        get { return trainingTime; }
        private set { SetProperty(ref trainingTime, value); }
    }

    public double RealTrainingTime
    {
        get { return realTrainingTime; }
        // Stores the exact time and a truncated copy; only the copy raises a change notification,
        // e.g. 59.9 is shown as 59.
        private set
        {
            realTrainingTime = value;
            TrainingTime = (int)value;
        }
    }

    public long InstantCost
    {
        get { return instantCost; }
        set { SetProperty(ref instantCost, value); }
    }

    private System.Collections.Generic.List<ItemQuantity> Costs
    {
        get { return costs; }
        set
        {
            // Assigned directly and without a change check, so every assignment re-announces all
            // currency properties.
            costs = value;
            RaiseCurrencyChanges();
        }
    }


    /// <summary>
    /// Per-unit quantity of the first matching cost, multiplied by the count; 50 food per unit with
    /// a count of 20 gives 1000. A currency missing from Costs costs 0.
    /// </summary>
    private long GetCost(DataID item)
    {
        for (int i = 0; i < Costs.Count; i++)
        {
            if (item == Costs[i].Item)
                return Costs[i].Quantity * TrainingCount;
        }

        return 0L;
    }

    /// <summary>
    /// The cost and affordability properties are computed on read, so they have to be announced by
    /// hand whenever Costs or TrainingCount changes.
    /// </summary>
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

    public long FoodCost { get { return GetCost(ReservedDataID.CurrencyFood); } }

    public bool FoodCostIsMet
    {
        get
        {
            // Each currency is checked on its own against the player's holdings; AllCostsMet needs
            // all four checks to pass.
            var quantity = new ItemQuantity(ReservedDataID.CurrencyFood, FoodCost);

            var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();

            return currencyModel.CanAfford(quantity);
        }
    }

    public long WoodCost { get { return GetCost(ReservedDataID.CurrencyWood); } }

    public bool WoodCostIsMet
    {
        get
        {
            var quantity = new ItemQuantity(ReservedDataID.CurrencyWood, WoodCost);

            var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();

            return currencyModel.CanAfford(quantity);
        }
    }

    public long IronCost { get { return GetCost(ReservedDataID.CurrencyIron); } }

    public bool IronCostIsMet
    {
        get
        {
            var quantity = new ItemQuantity(ReservedDataID.CurrencyIron, IronCost);

            var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();

            return currencyModel.CanAfford(quantity);
        }
    }

    public long StoneCost { get { return GetCost(ReservedDataID.CurrencyStone); } }

    public bool StoneCostIsMet
    {
        get
        {
            var quantity = new ItemQuantity(ReservedDataID.CurrencyStone, StoneCost);

            var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();

            return currencyModel.CanAfford(quantity);
        }
    }

    public bool IsFocusTroopLocked
    {
        get { return isFocusTroopLocked; }
        set { SetProperty(ref isFocusTroopLocked, value); }
    }

    public TroopEntry FocusTroopEntry
    {
        get { return focusTroopEntry; }
        private set { SetProperty(ref focusTroopEntry, value); }
    }

    public int FocusTroopCount
    {
        get { return focusTroopCount; }
        set { SetProperty(ref focusTroopCount, value); }
    }

    public double TrapCapacity
    {
        get { return trapCapacity; }
        private set { SetProperty(ref trapCapacity, value); }
    }

    #endregion

    #region Private methods

    private ILogger Log { get; set; }

    /// <summary>
    /// Runs before OnEnable, so the logger and the three property entries exist when OnEnable
    /// subscribes to them.
    /// </summary>
    private void Awake()
    {
        Log = LogManager.GetLogger<TroopTrainingManager>();

        InitializeWatchedProperties();
    }

    private void InitializeWatchedProperties()
    {
        var propertyModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();

        drivenTrainingSpeedBuff = propertyModel.GetPropertyModelEntry(ReservedDataID.Driven_TrainingSpeed);

        drivenTrapSpeedBuff = propertyModel.GetPropertyModelEntry(ReservedDataID.Driven_TrapSpeed);
        drivenTrapCapacity = propertyModel.GetPropertyModelEntry(ReservedDataID.Driven_TrapCapacity);

    }

    /// <summary>
    /// Runs on every activation because the panel instance is reused; it refocuses, then reads the
    /// buff values, then checks trap validity, which needs the capacity read just before.
    /// </summary>
    private void OnEnable()
    {
        if (selectionService == null)
            selectionService = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();

        UpdateFocusTarget();
        InstantCost = GoldConversionUtils.CalculateInstantCost(Costs, RealTrainingTime, TrainingCount);

        // Subscribing before reading the cached values means buff changes made after this point
        // reach UpdateTrainingTime.
        StartWatchingForPropertyChanges();
        UpdateCachedPropertyValues();

        RefreshTrapAmountValid();
        RaiseCurrencyChanges();

        // Locking is only recomputed when a unit is focused; with an empty list FocusTroop can
        // still be null here.
        if (FocusTroop != null)
        {
            IsFocusTroopLocked = FocusTroop.RequiredBuildingLevel > selectionService.SelectedBuilding.Level;
        }
    }

    /// <summary>
    /// On the first activation this runs after OnEnable and applies the focus a second time.
    /// </summary>
    private void Start()
    {
        UpdateFocusTarget();
    }

    /** For bringing panels (which aren't reinstantiated each time) back into proper 
     * focused (rather than staying on whatever focus they had when first instantiated)
     */
    private void UpdateFocusTarget()
    {
        // Before a combat class has been set there is nothing to focus.
        if (TroopList.Count == 0)
            return;

        if (SetFocusTargetFromTargetSelector())
            return;

        SetDefaultFocusTarget();
    }

    private void OnDisable()
    {
        // Dropping the selector means the next enable falls back to the highest unlocked unit
        // unless Initialize supplies a new one.
        ClearTargetSelector();
    }

    private void SetDefaultFocusTarget()
    {
        CurrentPosition = GetHighestUnlockedTroopPosition(CombatClass);

        UpdateFocusTroopCount();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Both speed buffs share UpdateTrainingTime, so it has to be removed from each entry
        // separately.
        drivenTrapSpeedBuff.PropertyChanged -= UpdateTrainingTime;
        drivenTrapCapacity.PropertyChanged -= UpdateTrapCapacity;
        drivenTrainingSpeedBuff.PropertyChanged -= UpdateTrainingTime;

    }

    private void StartWatchingForPropertyChanges()
    {
        SubscribeToProperty(drivenTrapSpeedBuff, UpdateTrainingTime);
        SubscribeToProperty(drivenTrapCapacity, UpdateTrapCapacity);
        SubscribeToProperty(drivenTrainingSpeedBuff, UpdateTrainingTime);
    }

    private void SubscribeToProperty(PropertyModelEntry entry, PropertyChangedEventHandler method)
    {
        //This is stupid.  But it is also pragmatic.
        //This fixes the duplicate subscription issue where unsubscribing only removes one subscription.
        entry.PropertyChanged -= method;
        entry.PropertyChanged += method;
    }

    private void UpdateTrapCapacity(object sender, PropertyChangedEventArgs e)
    {
        // Stores the capacity as a double, as the property model supplies it.
        TrapCapacity = drivenTrapCapacity.PropertyValue;
    }

    /// <summary>
    /// Needs a focused unit. Traps are counted in the trap group and all other classes in the army
    /// group.
    /// </summary>
    private void UpdateFocusTroopCount()
    {
        ArmyModel.ArmyGroup armyTypeToCheck = ArmyModel.ArmyGroup.Army;
        if (FocusTroop.CombatClass == CombatClass.Trap)
        {
            armyTypeToCheck = ArmyModel.ArmyGroup.Trap; // Traps need to be in the soldiers list so we can filter them from being enumerated correctly in the UI.
        }
        
        FocusTroopCount = ServiceProvider.Current.GetRequiredService<ArmyModel>().GetTroopCount(armyTypeToCheck, FocusTroop.DID);
    }

    /// <summary>
    /// Handler for either speed buff: it refreshes both cached buffs and the capacity, then
    /// recomputes time when a unit is focused. Instant cost is recomputed in either case, using the
    /// last known time.
    /// </summary>
    private void UpdateTrainingTime(object sender, PropertyChangedEventArgs e)
    {
        UpdateCachedPropertyValues();

        if (FocusTroop != null)
        {
            RealTrainingTime = CalculateTrainingTime(FocusTroop.TrainingTime);
        }

        InstantCost = GoldConversionUtils.CalculateInstantCost(Costs, RealTrainingTime, TrainingCount);
    }

    private void UpdateCachedPropertyValues()
    {
        cachedTrainingSpeedBuff = drivenTrainingSpeedBuff.PropertyValue;
        cachedTrapSpeedBuff = drivenTrapSpeedBuff.PropertyValue;
        UpdateTrapCapacity(null, null); // For some reason, the property model stores capacity as a double
    }


    /// <summary>
    /// Returns the first position holding the largest Tier among units the selected building has
    /// unlocked. Because highestTier starts at 0, units with Tier 0 or less are never picked, and
    /// the result defaults to position 0.
    /// </summary>
    private int GetHighestUnlockedTroopPosition(CombatClass troopType)
    {
        int highestTier = 0;
        var highestPosition = 0;

        for (int i = 0; i < TroopList.Count; i++)
        {
            ICombatUnit combatUnit = troopList[i].CombatUnit;

            if (selectionService.SelectedBuilding.Level < combatUnit.RequiredBuildingLevel)
                continue;
                
            if (combatUnit.Tier > highestTier)
            {
                highestTier = combatUnit.Tier;
                highestPosition = i;
            }
        }

        return highestPosition;
    }

    public ICommand IncrementTrainingCountCommand
    {
        get
        {
            // Created once on first access so bindings keep the same instance; the increment goes
            // through the TrainingCount setter and is clamped at the maximum.
            return incrementTrainingCountCommand ?? (incrementTrainingCountCommand = new RelayCommand(_ => TrainingCount++));
        }
    }

    public ICommand DecrementTrainingCountCommand
    {
        get
        {
            return decrementTrainingCountCommand ?? (decrementTrainingCountCommand = new RelayCommand(_ => TrainingCount--));
        }
    }

    public ICommand TrainNowCommand
    {
        get
        {
            // The second delegate is the can-execute check; setters call SafeUpdate on this
            // command so the check is re-run when the count, focus or trap validity changes.
            return trainNowCommand ?? (trainNowCommand =
                new PromiseCommand(_ => TrainNow(), _ => CanTrainNow()));
        }
    }

    /// <summary>
    /// Checks only the count and trap capacity, not the resource costs, because an instant train is
    /// paid in gold; TrainNow checks the gold itself.
    /// </summary>
    private bool CanTrainNow()
    {
        if (trainingCount <= 0)
            return false;

        if (FocusTroop.CombatClass == CombatClass.Trap)
            return TrapAmountIsValid;

        return true;
    }

    public ICommand TrainCommand
    {
        get
        {
            return trainCommand ?? (trainCommand =
                new PromiseCommand(_ => Train(), _ => CanTrain()));
        }
    }

    /// <summary>
    /// Sends a normal training request for the focused unit at the selected building. The analytics
    /// event is built before the request so it records the values the player confirmed.
    /// </summary>
    private IPromise Train()
    {
        var building = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding;

        TroopTrapTrainingStart trainingEvent = AnalyticEventUtils.PrepareTroopTrapTrainingEvent(building, FocusTroop, TrainingCount, MaxTrainingCount, Costs);

        PlayTrainSoundFX(FocusTroop.DID);

        TroopService troopServiceClient = ServiceProvider.Current.GetRequiredService<TroopService>();
        var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        var buildingIID = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.IID;
        return troopServiceClient.TrainTroopsDeferred(buildingIID, FocusTroop.DID, TrainingCount)
            .Then(taskScheduler,
                    (InventoryResponse inventoryResponse) =>
                    {
                        // On success, in order: quest progress, analytics, local inventory, then
                        // closing the panels and clearing the building selection.
                        QuestModel.Current.TroopsTrained(FocusTroop, TrainingCount, false);

                        AnalyticEventUtils.FinalizeTroopTrapTrainingEvent(trainingEvent, inventoryResponse);

                        ServiceProvider.Current.GetRequiredService<GameShared.InventoryCache>().UpdateInventory(inventoryResponse);
                        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
                        ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();

                        // A failure to schedule the local completion notification is logged and
                        // does not affect the training that already succeeded.
                        if (NotificationService.Current.IsSupported)
                        {
                            try
                            {
                                NotificationService.Current.LocalCoordinator.ScheduleComparingAlertDateOfType(new BuildingTrainingPushNotification(buildingIID));
                            }
                            catch (Exception e)
                            {
                                Log.Error("Failed to schedule local push notification, Error: [{0}]", e);
                            }
                        }

                    })
            .Catch(exc =>
                    {
                        Log.Error("Unable to train [{0}] of troop [{1}]! \n{2}", TrainingCount, FocusTroop.DID.Name, exc);
                        CommonErrorHandler.Handle(exc);
                    });
    }

    private bool AllCostsMet()
    {
        return WoodCostIsMet && FoodCostIsMet && IronCostIsMet && StoneCostIsMet;
    }

    /// <summary>
    /// A normal train needs a positive count and all four currency costs met; traps must also fit
    /// the remaining trap capacity.
    /// </summary>
    private bool CanTrain()
    {
        if(trainingCount <= 0)
            return false;

        if (FocusTroop.CombatClass == CombatClass.Trap)
            return TrapAmountIsValid && AllCostsMet();

        return AllCostsMet();
    }

    public ICommand OpenConfirmTrainNowCommand
    {
        get
        {
            return openConfirmTrainNowCommand ?? (openConfirmTrainNowCommand = new RelayCommand(_ => OpenConfirmTrainNow()));
        }
    }

    /// <summary>
    /// Builds the gold confirmation message from the current InstantCost and the building's
    /// localized name; confirming the dialog runs TrainNowCommand.
    /// </summary>
    private void OpenConfirmTrainNow()
    {
        string buildingName = LocalizationService.Current.Get(ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.BuildingStaticData.Name);

        string message;
        // HACK: hardcoding a special prompt for splitting up traps or building defenses
        if (CombatClass == CombatClass.Trap || CombatClass == CombatClass.Defense)
            message = string.Format(LocalizationService.Current.Get("GOLDSPEND_BUILDTHESE"), InstantCost);
        else
            message = string.Format(LocalizationService.Current.Get("GOLDSPEND_TROOPTRAINING"), InstantCost);

        DialogUtils.ConfirmGoldSpendDialog(buildingName, message, TrainNowCommand);
    }

    /// <summary>
    /// Instant training for gold. When the player cannot afford InstantCost it returns null and
    /// sends no request.
    /// </summary>
    private IPromise TrainNow()
    {
        var goldItemQuantity = new ItemQuantity(ReservedDataID.CurrencyGold, InstantCost);
        if (!PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, InstantCost))
        {
            return null;
        }

        PlayTrainSoundFX(FocusTroop.DID);

        // The analytics cost summary is the resource costs plus the gold amount, copied so that
        // Costs itself is not changed.
        List<ItemQuantity> costSummaryPieces = new List<ItemQuantity>(Costs);
        costSummaryPieces.Add(goldItemQuantity);
        var building = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding;

        TroopTrapTrainingStart trainingEvent = AnalyticEventUtils.PrepareTroopTrapTrainingEvent(building, FocusTroop, TrainingCount, MaxTrainingCount, costSummaryPieces, InstantCost);

        // Captured before the request so analytics reports the time that was skipped.
        int secondsRushed = TrainingTime;
        // Raises the displayed count right away; on success UpdateFocusTroopCount replaces it with
        // the count from the army model.
        FocusTroopCount = FocusTroopCount + TrainingCount;

        TroopService troopServiceClient = ServiceProvider.Current.GetRequiredService<TroopService>();
        var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

        var buildingIID = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.IID;
        return troopServiceClient.TrainTroopsDeferred(buildingIID, FocusTroop.DID, TrainingCount, true)
            .Then(taskScheduler,
                    (InventoryResponse inventoryResponse) =>
                    {
                        // On success it records analytics, updates inventory, queues a collect
                        // notification, advances quests, then refreshes the count, costs, instant
                        // cost and trap validity so the panel can be used again without reopening.
                        AnalyticEventUtils.FinalizeInstantTroopTrapTrainingEvent(trainingEvent, secondsRushed);
                        ServiceProvider.Current.GetRequiredService<InventoryCache>().UpdateInventory(inventoryResponse);

                        PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new TroopCollectNotificationModel(FocusTroop, TrainingCount));

                        QuestModel.Current.TroopsTrained(FocusTroop, TrainingCount, true);

                        UpdateFocusTroopCount();

                        RaiseCurrencyChanges();
                        InstantCost = GoldConversionUtils.CalculateInstantCost(Costs, RealTrainingTime, TrainingCount);
                        RefreshTrapAmountValid();
                    })
            .Catch(exc =>
                    {
                        Log.Error("Unable to instant train [{0}] of troop [{1}]! \n{2}", TrainingCount, FocusTroop.DID.Name, exc);
                        CommonErrorHandler.Handle(exc);
                    });
    }

    private void PlayTrainSoundFX(DataID dataID)
    {
        // An invalid ID plays nothing; errors from loading or playing the sound are only logged.
        if (dataID == DataID.Invalid)
            return;

        // Fetch the sound data for the troop type being played
        ServiceProvider.Current.GetService<AudioService>().PlayAssociatedSoundDeferred(dataID, "Training")
            .Catch(exception => Turbine.Logging.LogManager.GetLogger<TroopTrainingManager>().Error("{0}", exception));
    }
    #endregion

    #region IInitializable Implementation

    /**
    *  Here for IInitializable.  Unfortunately necessary to avoid a hack with rocket panels, or a new abstract class, or tricking it into being one.
    */
    public void Initialize(System.Object arg, System.Object panelType)
    {
        // Any argument that is not an ITargetSelector, including null, clears a previously stored
        // selector.
        if (arg is ITargetSelector)
        {
            this.targetSelector = (ITargetSelector)arg;
        }
        else
        {
            targetSelector = null;
        }
    }
    /// <summary>
    /// Returns true only when the selector named a unit in the current list and it was focused; an
    /// invalid ID, an unknown ID or an exception returns false so the caller falls back to the
    /// default focus.
    /// </summary>
    public bool SetFocusTargetFromTargetSelector()
    {
        try
        {
            DataID requestedTargetDID;
            if (targetSelector != null)
            {
                requestedTargetDID = targetSelector.GetTargetDataID();

                if (requestedTargetDID == DataID.Invalid)
                {
                    return false;
                }

                var listPosition = troopDIDList.IndexOf(requestedTargetDID);

                // list is not sortable, so list will return -1 for not found
                if (listPosition < 0)
                {
                    return false;
                }

                // Converts from troopDIDList order to TroopList order; with three units, list
                // position 1 maps to 3 - 1 - 1 = 1, and position 0 maps to 2, the last entry.
                CurrentPosition = TroopList.Count - 1 - listPosition;
                return true;
            }
            
        }
        catch (Exception e)
        {
            Logger.Error("Error attempting to focus using target selector: {0}", e);

        }
        return false;
        
    }
    #endregion
    
    #region ITargetable Implementation

    /**
     * Here for ITargetable.  Unfortunately necessary to avoid a hack with rocket panels, or a new abstract class, or tricking it into being one.
     */
    public void ClearTargetSelector()
    {
        // Called on disable, so a selector only applies while the panel stays enabled.
        targetSelector = null;
    }

    #endregion
}
