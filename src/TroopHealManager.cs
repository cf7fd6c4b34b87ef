/*
 * Drives the healing panel for wounded troops as a MonoBehaviour view-model. Assigning
 * WoundedTroopList rebuilds the sorted WoundedTroopEntry list and keeps earlier selections.
 * UpdateValues then derives the per-currency costs, reduced by the heal-cost buff, along with the
 * buffed heal time, the gold price to heal at once and one can-afford flag per currency. Awake
 * subscribes to three driven property entries and OnDestroy unsubscribes. Any change to those
 * entries refreshes the cached buff values and recomputes everything. OnEnable forgets old
 * selections and resets the quick-select button, which preselects what the player can afford. The
 * Heal and InstantHeal commands send the selected loadout to the healing service.
 */
using GameClient;
using GameShared;
using GameShared.Combat;
using HealingServiceClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Unity;
using UnityEngine;
using Turbine.Threading.Deferrable;
using Turbine.ComponentModel;
using Turbine.Logging;
using Combat = GameShared.Combat;

public class TroopHealManager : NotificationMonoBehaviour
{
    // Logging
    protected Turbine.Logging.ILogger Log { get; private set; }

    /// <summary>
    /// Remembers each troop's selected count by DID between rebuilds of the entry list. OnEnable
    /// clears it.
    /// </summary>
    private Dictionary<DataID, int> previouslySelectedTroops = new Dictionary<DataID, int>();

    protected PropertyModelEntry drivenHealTimeProperty;
    protected PropertyModelEntry drivenHealCostProperty;
    protected PropertyModelEntry drivenWoundedCapacity;
    /// <summary>
    /// Latest values of the driven heal-cost and heal-time properties, passed to
    /// CalculateBuffReduceFormula.
    /// </summary>
    private double cachedHealCostProperty = default(double);
    private double cachedHealTimeProperty = default(double);

    private Dictionary<DataID, int> woundedTroopList;
    public Dictionary<DataID, int> WoundedTroopList
    {
        get { return woundedTroopList; }
        set
        {
            SetProperty(ref woundedTroopList, value, () => WoundedTroopList);
            UpdateWoundedTroopEntries();
        }
    }

    void Awake()
    {
        var propertyModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();
        drivenHealTimeProperty = propertyModel.GetPropertyModelEntry(ReservedDataID.Driven_HealTime);
        drivenHealCostProperty = propertyModel.GetPropertyModelEntry(ReservedDataID.Driven_HealCost);
        drivenWoundedCapacity = propertyModel.GetPropertyModelEntry(ReservedDataID.Driven_WoundedCapacity);
        drivenHealTimeProperty.PropertyChanged += this.OnPropertyChanged;
        drivenHealCostProperty.PropertyChanged += this.OnPropertyChanged;
        drivenWoundedCapacity.PropertyChanged += this.OnPropertyChanged;

        Log = LogManager.GetLogger<TroopHealManager>();
    }

    /// <summary>
    /// Any one of the three driven properties changing re-reads all three and then recomputes
    /// costs, time and flags.
    /// </summary>
    protected void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        this.UpdateCachedPropertyValues();
        this.UpdateValues();
    }

    private void UpdateCachedPropertyValues()
    {
        this.WoundedCapacity = (int)drivenWoundedCapacity.PropertyValue;
        this.cachedHealCostProperty = drivenHealCostProperty.PropertyValue;
        this.cachedHealTimeProperty = drivenHealTimeProperty.PropertyValue;
    }

    void OnEnable()
    {
        this.UpdateCachedPropertyValues();
        this.previouslySelectedTroops.Clear();
        this.UpdateWoundedTroopEntries();
        SelectButtonState = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        drivenHealTimeProperty.PropertyChanged -= this.OnPropertyChanged;
        drivenHealCostProperty.PropertyChanged -= this.OnPropertyChanged;
        drivenWoundedCapacity.PropertyChanged -= this.OnPropertyChanged;
    }

    private bool invalidator = false;
    private List<WoundedTroopEntry> woundedTroopEntries = new List<WoundedTroopEntry>();
    /// <summary>
    /// While invalidator is true the getter returns null. UpdateWoundedTroopEntries raises a change
    /// during that window and then again after it. Readers therefore see null and then the list, so
    /// the same list instance is reported as a new value.
    /// </summary>
    public List<WoundedTroopEntry> WoundedTroopEntries
    {
        get
        {
            if (this.invalidator)
                return null;
            return this.woundedTroopEntries;
        }
        set { SetProperty(ref woundedTroopEntries, value, () => WoundedTroopEntries); }
    }

    private int totalTroopsToHeal = 0;
    public int TotalTroopsToHeal
    {
        get { return totalTroopsToHeal; }
        set { SetProperty(ref totalTroopsToHeal, value, () => TotalTroopsToHeal); }
    }

    /// <summary>
    /// First saves each current entry's selection, then rebuilds the entries from WoundedTroopList.
    /// A saved selection is capped at the new wounded count: 8 selected with 5 now wounded restores
    /// 5. TotalWounded is recounted from zero. A null list leaves no entries.
    /// </summary>
    private void UpdateWoundedTroopEntries()
    {
        foreach(var entry in this.woundedTroopEntries)
        {
            this.previouslySelectedTroops[entry.TroopStaticData.DID] = entry.Current;
        }

        this.woundedTroopEntries.Clear();

        var troopLookupService = ServiceProvider.Current.GetService<GameShared.TroopLookupService>();

        TotalWounded = 0;

        if(this.WoundedTroopList != null)
        {
            foreach (var kvp in this.WoundedTroopList)
            {
                var def = (Combat.TroopDef)troopLookupService.GetCombatUnitForID(kvp.Key);
                var count = kvp.Value;
                TotalWounded += count;

                int previouslySelectedAmt = 0;
                if(this.previouslySelectedTroops.ContainsKey(def.DID))
                {
                    previouslySelectedAmt = Math.Min(kvp.Value, this.previouslySelectedTroops[def.DID]);
                }
                
                this.WoundedTroopEntries.Add(new WoundedTroopEntry(def, count, this, previouslySelectedAmt));
            }
        }
        // Sorts using WoundedTroopEntry's own ordering. The quick-select pass walks entries in
        // this order, so earlier entries are given currency first.
        this.woundedTroopEntries.Sort();
        invalidator = true;
        RaisePropertyChanged(() => WoundedTroopEntries);
        invalidator = false;
        RaisePropertyChanged(() => WoundedTroopEntries);
        this.UpdateValues();
    }

    private int totalWounded = 0;
    public int TotalWounded
    {
        get { return totalWounded; }
        set { SetProperty(ref totalWounded, value, () => TotalWounded); }
    }


    private int woundedCapacity = 0;
    public int WoundedCapacity
    {
        get { return woundedCapacity; }
        set { SetProperty(ref woundedCapacity, value, () => WoundedCapacity); }
    }

    private int selectButtonState = 0;
    public int SelectButtonState
    {
        get { return selectButtonState; }
        set
        {
            SetProperty(ref selectButtonState, value, () => SelectButtonState);
            UpdateSelectButton();
        }
    }

    List<ItemQuantity> costs = new List<ItemQuantity>();

    /// <summary>
    /// Rebuilds Costs from scratch from each entry's Current. Heal time adds up HealingTime times
    /// Current over all entries. Each per-unit healing cost is multiplied by Current, and its
    /// RealQuantity is reduced by the heal-cost buff. When an item is already listed, only
    /// RealQuantity is added to that existing entry.
    /// </summary>
    public void UpdateValues()
    {
        this.Costs.Clear();

        float totalHealTime = 0;
        TotalTroopsToHeal = 0;

        foreach (var woundedTroopEntry in this.WoundedTroopEntries)
        {

            totalHealTime += woundedTroopEntry.TroopStaticData.HealingTime * woundedTroopEntry.Current;

            TotalTroopsToHeal += woundedTroopEntry.Current;

            for (var i = 0; i < woundedTroopEntry.TroopStaticData.HealingCosts.Count; i++)
            {
                var healingCost = woundedTroopEntry.TroopStaticData.HealingCosts[i];
                var newCost = new ItemQuantity(healingCost.Item, healingCost.Quantity * woundedTroopEntry.Current);

                newCost.RealQuantity = PropertyModel.CalculateBuffReduceFormula(newCost.Quantity, cachedHealCostProperty);

                var existingCost = false;
                for (var j = 0; j < this.Costs.Count; j++)
                {
                    if (newCost.Item.Equals(this.Costs[j].Item))
                    {
                        existingCost = true;
                        this.Costs[j].RealQuantity += newCost.RealQuantity;
                        break;
                    }
                }
                if (!existingCost)
                {
                    this.Costs.Add(newCost);
                }
            }
        }

        this.RaiseCurrencyChanges();

       //healtime buff calc
       this.ApplyHealingTimeBuff(totalHealTime);

        // Lets bound controls re-check whether each command can run, now that the totals and costs
        // have changed.
        this.HealCommand.SafeUpdate();
        this.InstantHealCommand.SafeUpdate();
        this.OpenConfirmHealCommand.SafeUpdate();

        this.UpdateInstantCost();
        this.UpdateCostsMet();
    }

    void ApplyHealingTimeBuff(float healTime)
    {
        this.RealTotalHealingTime = PropertyModel.CalculateBuffReduceFormula(healTime, this.cachedHealTimeProperty);
    }

    /// <summary>
    /// Assigning a new list raises change notices for all four currency properties. The Clear and
    /// Add calls in UpdateValues do not raise these notices, which is why it calls
    /// RaiseCurrencyChanges itself.
    /// </summary>
    List<ItemQuantity> Costs
    {
        get { return this.costs; }
        set
        {
            this.costs = value;
            RaiseCurrencyChanges();
        }

    }

    private void RaiseCurrencyChanges()
    {
        RaisePropertyChanged(() => FoodCost);
        RaisePropertyChanged(() => WoodCost);
        RaisePropertyChanged(() => IronCost);
        RaisePropertyChanged(() => StoneCost);
    }

    public long FoodCost { get { return this.GetCost(ReservedDataID.CurrencyFood); } }
    public long WoodCost { get { return this.GetCost(ReservedDataID.CurrencyWood); } }
    public long IronCost { get { return this.GetCost(ReservedDataID.CurrencyIron); } }
    public long StoneCost { get { return this.GetCost(ReservedDataID.CurrencyStone); } }

    /// <summary>
    /// Linear scan of the costs list that returns the Quantity of the first entry for the item, or
    /// 0 when the item has no cost.
    /// </summary>
    long GetCost(DataID item)
    {
        for (var i = 0; i < this.costs.Count; i++)
        {
            if (item == this.costs[i].Item)
            {
                return this.costs[i].Quantity;
            }
        }

        return 0;
    }

    private bool foodCostIsMet;
    public bool FoodCostIsMet
    {
        get { return foodCostIsMet; }
        set { SetProperty(ref foodCostIsMet, value, () => FoodCostIsMet); }
    }

    private bool woodCostIsMet;
    public bool WoodCostIsMet
    {
        get { return woodCostIsMet; }
        set { SetProperty(ref woodCostIsMet, value, () => WoodCostIsMet); }
    }

    private bool stoneCostIsMet;
    public bool StoneCostIsMet
    {
        get { return stoneCostIsMet; }
        set { SetProperty(ref stoneCostIsMet, value, () => StoneCostIsMet); }
    }

    private bool ironCostIsMet;
    public bool IronCostIsMet
    {
        get { return ironCostIsMet; }
        set { SetProperty(ref ironCostIsMet, value, () => IronCostIsMet); }
    }

    private void UpdateCostsMet()
    {
        this.FoodCostIsMet = this.IsCostMet(ReservedDataID.CurrencyFood, this.FoodCost);
        this.WoodCostIsMet = this.IsCostMet(ReservedDataID.CurrencyWood, this.WoodCost);
        this.IronCostIsMet = this.IsCostMet(ReservedDataID.CurrencyIron, this.IronCost);
        this.StoneCostIsMet = this.IsCostMet(ReservedDataID.CurrencyStone, this.StoneCost);
    }

    /// <summary>
    /// A single ItemQuantity reused by every IsCostMet call; its item and quantity are overwritten
    /// before each CanAfford check.
    /// </summary>
    private ItemQuantity rc = new ItemQuantity(DataID.Invalid, 0);
    public bool IsCostMet(DataID currency, long cost)
    {
        this.rc.Item = currency;
        this.rc.Quantity = cost;
        return ServiceProvider.Current.GetRequiredService<CurrencyModel>().CanAfford(this.rc);
    }

    private string quickSelectText;
    public string QuickSelectText
    {
        get { return quickSelectText; }
        set { SetProperty(ref quickSelectText, value, () => QuickSelectText); }
    }
    private int totalHealingTime;
    public int TotalHealingTime
    {
        get { return totalHealingTime; }
        private set { SetProperty(ref totalHealingTime, value, () => TotalHealingTime); }
    }

    private double realTotalHealingTime;
    /// <summary>
    /// The setter stores the value without a change notice. It copies the value, truncated to int,
    /// into TotalHealingTime, which does notify: 125.9 becomes 125.
    /// </summary>
    public double RealTotalHealingTime
    {
        get { return realTotalHealingTime; }
        private set
        {
            realTotalHealingTime = value;
            TotalHealingTime = (int)value;
        }
    }

    

    private void UpdateInstantCost()
    {
        // Gold price from GoldConversionUtils, based on the current resource costs and the buffed
        // heal time, with a factor of 1.
        this.TotalHealNowCost = GoldConversionUtils.CalculateInstantCost(this.Costs, this.RealTotalHealingTime, 1);
    }

    private long totalHealNowCost;
    public long TotalHealNowCost
    {
        get { return totalHealNowCost; }
        set { SetProperty(ref totalHealNowCost, value, () => TotalHealNowCost); }
    }

    /// <summary>
    /// Looked up once on first access and cached: the highest-level MedicTent building entry, whose
    /// HealingModel tells the commands whether a heal is already running.
    /// </summary>
    private BuildingModelEntry healingTent;
    public BuildingModelEntry HealingTent
    {
        get
        {
            if (this.healingTent == null)
            {
                this.healingTent = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.MedicTent);
            }
            return this.healingTent;
        }

    }
    /// <summary>
    /// Greedy selection that walks the sorted entries. Each entry gets the largest count, up to its
    /// Total, that GetMaxAffordable allows given the buffed costs already committed to earlier
    /// entries. That entry's costs are then added to the running list, so later entries see less
    /// currency left. The counts are added to TotalTroopsToHeal.
    /// </summary>
    private void SelectAffordable()
    {
        List<ItemQuantity> selectAffordableCosts = new List<ItemQuantity>();

        var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();

        for (var i = 0; i < this.WoundedTroopEntries.Count; i++)
        {
            var woundedTroopEntry = this.WoundedTroopEntries[i];

            var healingCosts = woundedTroopEntry.TroopStaticData.HealingCosts;

            var canAffordQuantity = currencyModel.GetMaxAffordable(woundedTroopEntry.TroopStaticData.HealingCosts, selectAffordableCosts, 
                this.cachedHealCostProperty, woundedTroopEntry.Total);

            woundedTroopEntry.Current = canAffordQuantity;

			TotalTroopsToHeal += canAffordQuantity;
			for (var j = 0; j < healingCosts.Count; j++)
            {
                var healingCost = healingCosts[j];
                var existingCost = false;

                var newCost = new ItemQuantity(healingCost.Item, healingCost.Quantity * woundedTroopEntry.Current);
                newCost.RealQuantity = PropertyModel.CalculateBuffReduceFormula(newCost.Quantity, this.cachedHealCostProperty);

                for (var k = 0; k < selectAffordableCosts.Count; k++)
                {
                    if (newCost.Item.Equals(selectAffordableCosts[k].Item))
                    {
                        existingCost = true;
                        selectAffordableCosts[k].RealQuantity += newCost.RealQuantity;
                        break;
                    }
                }
                if (!existingCost)
                {
                    selectAffordableCosts.Add(newCost);
                }
            }
        }
    }

    ICommand selectAllCommand;
    public ICommand SelectAllCommand
    {
        get
        {
            if (this.selectAllCommand == null)
            {
                this.selectAllCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.SelectAll();
                    });
            }
            return this.selectAllCommand;
        }

    }
    /// <summary>
    /// Cycles the button state 0 → 1 → 2 → 0 on each press.
    /// </summary>
    private void SelectAll()
    {
        SelectButtonState = (SelectButtonState + 1) % 3;
    }

    /// <summary>
    /// State 1 selects every wounded troop, state 2 selects none, and state 0 selects what can be
    /// afforded. Each label names what the next press will do: after "all" it shows the none label,
    /// after "none" the recommended label, and after "affordable" the max label. This runs even
    /// when the state value did not change.
    /// </summary>
    private void UpdateSelectButton()
    {
        switch (this.SelectButtonState)
        {
            case 1:
                foreach (var woundedTroopEntry in this.WoundedTroopEntries)
                {
                    woundedTroopEntry.Current = woundedTroopEntry.Total;
                }
                QuickSelectText = LocalizationService.Current.Get("QUICK_SELECT_NONE");
                break;
            case 2:
                foreach (var woundedTroopEntry in this.WoundedTroopEntries)
                {
                    woundedTroopEntry.Current = 0;
                }
                QuickSelectText = LocalizationService.Current.Get("QUICK_SELECT_RECOMMENDED");
                break;
            default:
                this.SelectAffordable();
                QuickSelectText = LocalizationService.Current.Get("QUICK_SELECT_MAX");
                break;
        }
    }

    ICommand healCommand;
    public ICommand HealCommand
    {
        get
        {
            if (this.healCommand == null)
            {
                this.healCommand = new PromiseCommand(
                    (object arg) =>
                    {
                        return this.Heal();
                    },
                    (object arg) =>
                    {
                        // Heal is allowed only when every listed cost is covered, something is
                        // wounded and selected, and the tent is not already healing.
                        return this.CanPayCost() && this.HasWoundedTroops() && !this.HealingTent.HealingModel.IsHealing;
                    }
                );
            }
            return this.healCommand;
        }
    }

    /// <summary>
    /// Compares each cost's Quantity with the player's holdings for that item id. Any shortfall
    /// returns false; an empty cost list returns true.
    /// </summary>
    private bool CanPayCost()
    {
        var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();
        for (var i = 0; i < this.Costs.Count; i++)
        {
            var itemQty = this.Costs[i];
            if (currencyModel.GetQuantity(itemQty.Item.ID) < itemQty.Quantity)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Builds a map from troop DID to count, containing only entries with a selection above zero.
    /// </summary>
    private Dictionary<DataID, int> PrepareHealingLoadout(List<WoundedTroopEntry> woundedTroopEntries)
    {
        var healingLoadout = new Dictionary<DataID, int>();
        for (var i = 0; i < woundedTroopEntries.Count; i++)
        {
            var troopEntry = woundedTroopEntries[i];
            if (troopEntry.Current > 0)
            {
                healingLoadout.Add(troopEntry.TroopStaticData.DID, troopEntry.Current);
            }
        }
        return healingLoadout;
    }

    /// <summary>
    /// The analytics event is prepared before the request, with 0 gold spent. On success, on the
    /// Unity scheduler, the response updates the HealingModel and fully refreshes the inventory. On
    /// failure the loadout is logged as JSON. In either case the panels and the building selection
    /// are cleared afterwards.
    /// </summary>
    private IPromise Heal()
    {
        TroopHealingStart healAnalyticsEvent = AnalyticEventUtils.PrepareTroopHealEvent(this.WoundedTroopEntries, this.Costs, 0);

        var troops = this.PrepareHealingLoadout(this.WoundedTroopEntries);

        return ServiceProvider.Current.GetRequiredService<HealingService>().HealDeferred(troops)
                .Then(ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>(), (HealingResponse healingResponse) =>
                {
                    AnalyticEventUtils.FinalizeTroopHealEvent(healAnalyticsEvent, healingResponse);

                    ServiceProvider.Current.GetRequiredService<HealingModel>().UpdateFromCache(healingResponse);
                    ServiceProvider.Current.GetRequiredService<InventoryCache>().UpdateInventory(healingResponse.InventoryResult, InventoryUpdateType.Full);
                })
                .Catch((Exception exc) => {
                    Log.Error("Failed to heal troops [{0}]:\n{1}\n----", exc,
                       JsonConvert.SerializeObject(troops));
                    CommonErrorHandler.Handle(exc);
                })
                .Always((Exception ex) =>
                {
                    ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
                    ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
                });
    }

    private bool HasWoundedTroops()
    {
        return this.TotalWounded > 0 && this.TotalTroopsToHeal > 0;
    }

    ICommand openConfirmHealCommand;
    public ICommand OpenConfirmHealCommand
    {
        get
        {
            if (this.openConfirmHealCommand == null)
            {
                this.openConfirmHealCommand = new RelayCommand(
                    (object arg) =>
                    {
                        this.OpenConfirmHealNow();
                    },
                    (object arg) =>
                    {
                        // Unlike HealCommand, this does not check resource costs, because the heal
                        // is paid for in gold.
                        return this.HasWoundedTroops() && !this.HealingTent.HealingModel.IsHealing;
                    }
                );
            }
            return this.openConfirmHealCommand;
        }
    }

  
    /// <summary>
    /// Shows the gold confirmation dialog titled with the selected building's name and passes it
    /// InstantHealCommand to run if the player confirms.
    /// </summary>
    private void OpenConfirmHealNow()
    {
        string buildingName = LocalizationService.Current.Get(ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.BuildingStaticData.Name);
        string instantCostText = string.Format(LocalizationService.Current.Get("GOLDSPEND_HEALTHESE"), TotalHealNowCost);
        
        DialogUtils.ConfirmGoldSpendDialog(buildingName, instantCostText, this.InstantHealCommand);
    }

    ICommand instantHealCommand;
    public ICommand InstantHealCommand
    {
        get
        {
            if (this.instantHealCommand == null)
            {
                this.instantHealCommand = new PromiseCommand(
                    (object arg) =>
                    {
                        return this.InstantHeal();
                    },
                    (object arg) =>
                    {
                        return this.HasWoundedTroops() && !this.HealingTent.HealingModel.IsHealing;
                    }
                );
            }
            return this.instantHealCommand;
        }
    }

    /// <summary>
    /// Returns null without contacting the service when the gold price cannot be covered. The
    /// analytics cost list copies Costs and adds the gold line, leaving Costs itself unchanged.
    /// </summary>
    IPromise InstantHeal()
    {
        var instantCost = new ItemQuantity(ReservedDataID.CurrencyGold, TotalHealNowCost);

        if (!PurchaseUtils.CanAffordCurrency(instantCost.Item, instantCost.Quantity))
        {
            return null;
        }

        var costs = new List<ItemQuantity>(this.Costs);
        costs.Add(instantCost);

        TroopHealingStart healAnalyticsEvent = AnalyticEventUtils.PrepareTroopHealEvent(this.WoundedTroopEntries, costs, (int)this.TotalHealNowCost);

        var troops = this.PrepareHealingLoadout(this.WoundedTroopEntries);

        // Captured before the request, because the success path rebuilds the entries and would
        // recompute the healing time.
        var healingTimeSkipped = this.TotalHealingTime;

        return ServiceProvider.Current.GetRequiredService<HealingService>().InstantHealingDeferred(troops)
                .Then(ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>(), (InventoryResponse inventoryResponse) =>
                {
                    AnalyticEventUtils.FinalizeInstantTroopHealEvent(healAnalyticsEvent, healingTimeSkipped);

                    PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new HealingNotificationModel(troops));

                    ServiceProvider.Current.GetRequiredService<InventoryCache>().UpdateInventory(inventoryResponse, InventoryUpdateType.Full);

                    // Rebuilds the entries from the current WoundedTroopList, which recomputes
                    // selections, costs and flags.
                    this.UpdateWoundedTroopEntries();
                })
                .Catch((Exception exc) => {
                    Log.Error("Failed to instant heal troops [{0}]:\n{1}\n----", exc,
                        JsonConvert.SerializeObject(troops));
                    CommonErrorHandler.Handle(exc);
                })
                .Always((Exception ex) =>
                {
                    ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
                    ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
                });
    }
}
