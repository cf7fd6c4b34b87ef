/*
 * Runs a panel that applies a harvest boost item to one of the player's buildings. Initialize
 * unpacks a parameters object, and setting EntryItem rebuilds BuildingList. The list is built from
 * the building model's entries for the item's boost building, keeps only those above level zero,
 * sorts them by level from high to low, and then fetches current boosts so each row can run a
 * countdown. Selection is held as an index, an entry and a building IID, and the index setter
 * drives the other two. Both use commands need the selected building's timer to be idle; when it
 * is busy they step the selection to the next building instead.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

public class BoostHarvestSelection : NotificationObject, IInitializable
{
    private BoostCenterCategory category = null;
    private BoostEntryItem entryItem = null;
    private NotifyList<BoostHarvestSelection_BuildingEntry> buildingList = new NotifyList<BoostHarvestSelection_BuildingEntry>();
    private string itemsRemainingString;
    private BoostHarvestSelection_BuildingEntry selectedBuilding;
    private int selectedBuildingIndex;
    private long selectedBuildingIID;

    private ICommand useBoostCommand;
    private ICommand buyAndUseBoostCommand;

    public BoostHarvestSelection()
    {

    }

    public class BoostHarvestSelectionParameters
    {
        public BoostEntryItem EntryItem;
        public BoostCenterCategory Category;

        public BoostHarvestSelectionParameters()
        {
        }
    }

    public BoostCenterCategory Category
    {
        get { return category; }
        set { SetProperty(ref category, value, "Category"); }
    }


    public BoostEntryItem EntryItem
    {
        get { return entryItem; }
        set
        {
            SetProperty(ref entryItem, value, "EntryItem");
            // The rebuild runs on every assignment, including the same item again, so the list is
            // cleared and queried afresh each time.
            UpdateBuildingList();
        }
    }

    public string ItemsRemainingString
    {
        get { return itemsRemainingString; }
        set { SetProperty(ref itemsRemainingString, value, "ItemsRemainingString"); }
    }

    public NotifyList<BoostHarvestSelection_BuildingEntry> BuildingList
    {
        get { return buildingList; }
        set { SetProperty(ref buildingList, value, "BuildingList"); }
    }

    public BoostHarvestSelection_BuildingEntry SelectedBuilding
    {
        get { return selectedBuilding; }
        set
        {
            // The old entry's Selected flag is cleared before it is replaced, so at most one row
            // shows as selected.
            if (SelectedBuilding != null)
                SelectedBuilding.Selected = false;

            SetProperty(ref selectedBuilding, value, "SelectedBuilding");

            if (SelectedBuilding != null)
            {
                SelectedBuilding.Selected = true;
                // The IID mirrors the selected entry and falls back to 0 when nothing is selected;
                // UseBoost sends this value to the harvest service.
                SelectedBuildingIID = SelectedBuilding.BuildingIID;
            }
            else
            {
                SelectedBuildingIID = 0;
            }
        }
    }

    public int SelectedBuildingIndex
    {
        get { return selectedBuildingIndex; }
        set
        {
            SetProperty(ref selectedBuildingIndex, value, "SelectedBuildingIndex");
            // An out-of-range index is stored but leaves SelectedBuilding unchanged; for example,
            // index 0 on an empty list keeps whatever entry was selected before.
            if (BuildingList.Count > SelectedBuildingIndex)
                SelectedBuilding = BuildingList[SelectedBuildingIndex];
        }
    }

    public long SelectedBuildingIID
    {
        get { return selectedBuildingIID; }
        set { SetProperty(ref selectedBuildingIID, value, "SelectedBuildingIID"); }
    }

    public void Initialize(object arg, object panelType)
    {
        // The direct cast throws unless arg is a BoostHarvestSelectionParameters. Category must be
        // set before EntryItem, because the EntryItem setter builds rows whose constructors read
        // Category.Icon.
        var det = (BoostHarvestSelectionParameters)arg;
        Category = det.Category;
        EntryItem = det.EntryItem;
    }

    private void UpdateBuildingList()
    {
        BuildingList.Clear();
        // The index is reset before the early returns, so a null item or a null building query
        // still leaves the selection at 0.
        SelectedBuildingIndex = 0;

        if (EntryItem == null)
        {
            return;
        }

        var buildings = Turbine.ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>().GetBuildingEntriesForDID(EntryItem.ItemInData.BoostBuilding);

        if (buildings == null)
        {
            return;
        }

        foreach (var building in buildings)
        {
            if (building.Level > 0)
            {
                // The 0 index is provisional; the real position is set once sorting is done.
                AddToSortedList(new BoostHarvestSelection_BuildingEntry(0, building, this));
            }
        }

        // Indices are assigned only after all inserts, because each Insert shifts later rows;
        // SelectBuilding depends on these matching list positions.
        for (int i = 0; i < BuildingList.Count; i++)
        {
            BuildingList[i].buildingIndex = i;
        }

        // Selecting 0 again now that the list is filled picks the highest-level building.
        SelectedBuildingIndex = 0;
        UpdateBoostDeferred();
    }

    /// <summary>
    /// Returns the promise so callers can chain on it. Every row receives the whole boost list and
    /// picks out its own building by IID.
    /// </summary>
    public Turbine.Threading.Deferrable.IPromise UpdateBoostDeferred()
    {
        return Turbine.ServiceProvider.Current.GetRequiredService<HarvestServiceClient.HarvestService>().GetBoostsDeferred().Then(response =>
        {
            foreach (var entry in BuildingList)
            {
                entry.ProcessBoostsResponse(response.BoostsResponse);
            }
        });
    }

    private void AddToSortedList(BoostHarvestSelection_BuildingEntry entry)
    {
        // Each entry goes in before the first row with a lower level, giving descending levels
        // with ties kept in arrival order. For example, adding levels 3a, 5, 3b gives [3a], then
        // [5, 3a], then [5, 3a, 3b].
        for (int i = 0; i < BuildingList.Count; ++i)
        {
            if (entry.Level > BuildingList[i].Level)
            {
                BuildingList.Insert(i, entry);
                return;
            }
        }

        BuildingList.Add(entry);
    }


    public ICommand ClosePanelCommand
    {
        get { return GameClient.PanelViewService.Current.PanelViewQueue.ClosePanelCommand; }
    }

    public ICommand UseBoostCommand
    {
        get
        {
            if (useBoostCommand == null)
            {
                useBoostCommand = new RelayCommand((args) =>
                    {
                        UseBoost();
                    });
            }
            return useBoostCommand;
        }
    }

    private void UseBoost()
    { 
        // When the selected building cannot take a boost, the selection moves on and wraps around;
        // with 3 buildings, index 2 becomes 0.
        if (!CanUseBoost())
        {
            if (BuildingList.Count > 0)
                SelectedBuildingIndex = (SelectedBuildingIndex + 1) % BuildingList.Count;
            return;
        }

        // An item that is not owned does nothing here; buying it goes through
        // BuyAndUseHarvestBoost.
        if (!EntryItem.ItemInInventory.Owned)
        {
            return;
        }

        // Sends the selected building's IID and the item's DID. On success the inventory is marked
        // as used, and boosts are fetched again so the boosted row starts its timer before the
        // selection advances.
        Turbine.ServiceProvider.Current.GetRequiredService<HarvestServiceClient.HarvestService>().AddBoostForItemDeferred(SelectedBuildingIID, (long)EntryItem.ItemInData.DID)
                 .Then(response =>
                     {
                        Turbine.ServiceProvider.Current.GetRequiredService<InventoryCache>().UpdateInventory(response.InventoryResult, InventoryUpdateType.Used);
                        UpdateBoostDeferred().Then(() =>
                            {
                                SelectedBuildingIndex = (SelectedBuildingIndex + 1) % BuildingList.Count;
                            });
                     });
    }

    private bool CanUseBoost()
    {
        // The index must fall inside the list and the selected row's timer must not be running.
        return (BuildingList.Count > SelectedBuildingIndex && !SelectedBuilding.TimerActive);
    }

    public ICommand BuyAndUseBoostCommand
    {
        get
        {
            if (buyAndUseBoostCommand == null)
            {
                buyAndUseBoostCommand = new RelayCommand((args) =>
                    {
                        BuyAndUseHarvestBoost();
                    });
            }
            return buyAndUseBoostCommand;
        }
    }

    private void BuyAndUseHarvestBoost()
    {
        if (!CanUseBoost())
        {
            if (BuildingList.Count > 0)
                SelectedBuildingIndex = (SelectedBuildingIndex + 1) % BuildingList.Count;
            return;
        }

        string name = GameClient.LocalizationService.Current.Get(EntryItem.ItemInData.Name);
        // The confirmation text fills the localized template with the item's gold cost and its
        // localized name.
        string desc = string.Format(GameClient.LocalizationService.Current.Get("GOLDSPEND_BUYTHIS"), EntryItem.StoreItem.GoldCost, GameClient.LocalizationService.Current.Get(EntryItem.ItemInData.Name));

        // The purchase runs only if the player confirms the gold-spend dialog.
        GameClient.DialogUtils.ConfirmGoldSpendDialog(name, desc, new GameClient.PromiseCommand(arg => GetAndUseItem()));
    }

    public Turbine.Threading.Deferrable.IPromise GetAndUseItem()
    {
        // Buys exactly one item and then calls UseBoost, which checks CanUseBoost and ownership
        // again at that point.
        return PurchaseUtils.PurchaseItemDeferred(EntryItem.StoreItem, 1).Then(
            () =>
            {
                UseBoost();
            });
    }
}

/// <summary>
/// One selectable building row for the panel, holding its IID, level, icon, selection flag and
/// boost countdown.
/// </summary>
public class BoostHarvestSelection_BuildingEntry : NotificationObject
{
    private BoostHarvestSelection boostHarvestSelection;
    private Turbine.Threading.Tasks.IUnityTaskScheduler taskScheduler;

    public BoostHarvestSelection_BuildingEntry(int index, GameClient.BuildingModelEntry bldgentry, BoostHarvestSelection bhs)
    {
        taskScheduler = Turbine.ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
        boostHarvestSelection = bhs;
        // The icon comes from the owner's Category, so the owner must have Category set before
        // rows are built.
        BuildingSprite = bhs.Category.Icon;
        buildingIndex = index;
        BuildingIID = bldgentry.IID;
        Level = bldgentry.Level;
    }

    /// <summary>
    /// This is the row's position in the owner's BuildingList. The owner assigns it after sorting,
    /// and SelectBuilding uses it.
    /// </summary>
    public int buildingIndex;

    private long buildingIID;
    public long BuildingIID
    {
        get { return buildingIID; }
        set { SetProperty(ref buildingIID, value, "BuildingIID"); }
    }

    private bool selected;
    public bool Selected
    {
        get { return selected; }
        set { SetProperty(ref selected, value, "Selected"); }
    }

    private string buildingSprite;
    public string BuildingSprite
    {
        get { return buildingSprite; }
        set { SetProperty(ref buildingSprite, value, "BuildingSprite"); }
    }

    private int level;
    public int Level
    {
        get { return level; }
        set { SetProperty(ref level, value, "Level"); }
    }

    private bool timerActive;
    public bool TimerActive
    {
        get { return timerActive; }
        set
        {
            // The countdown coroutine starts only when SetProperty reports a change and the new
            // value is true, so setting true again does not start a second loop.
            if (SetProperty(ref timerActive, value, "TimerActive") && TimerActive)
                taskScheduler.StartCoroutine(UpdateTime);
        }
    }

    private DateTime endTime;
    public DateTime EndTime
    {
        get { return endTime; }
        set
        {
            SetProperty(ref endTime, value, "EndTime");
            // Any EndTime, even one already in the past, turns the timer on; the coroutine's first
            // tick then finds no time left and turns it off again.
            TimerActive = true;
        }
    }

    private int timeRemaining;
    public int TimeRemaining
    {
        get { return timeRemaining; }
        set
        {
            SetProperty(ref timeRemaining, value, "TimeRemaining");
            // The ratio is measured against a 24-hour span; for example, 43200 seconds left gives
            // 0.5.
            TimeRatio = (float)TimeRemaining / (float)(TimeSpan.FromHours(24.0f).TotalSeconds);
            // Clearing TimerActive ends the UpdateTime loop at its next check.
            if (TimeRemaining <= 0)
                TimerActive = false;
        }
    }

    private float timeRatio;
    public float TimeRatio
    {
        get { return timeRatio; }
        set { SetProperty(ref timeRatio, value, "TimeRatio"); }
    }

    private ICommand selectBuildingCommand;
    public ICommand SelectBuildingCommand
    {
        get
        {
            if (selectBuildingCommand == null)
            {
                selectBuildingCommand = new RelayCommand((arg) =>
                    {
                        SelectBuilding();
                    });
            }
            return selectBuildingCommand;
        }
    }

    public void SelectBuilding()
    {
        // Goes through the owner's index setter so that Selected flags and the IID are updated
        // there.
        boostHarvestSelection.SelectedBuildingIndex = this.buildingIndex;

    }

    public void ProcessBoostsResponse(List<HarvestServiceClient.BoostEntry> boostResponse)
    {
        // Only the first boost matching this IID is used. A row with no match keeps its previous
        // EndTime and timer state.
        foreach (HarvestServiceClient.BoostEntry boostEntry in boostResponse)
        {
            if (boostEntry.BuildingID == BuildingIID)
            {
                EndTime = boostEntry.EndTime;
                break;
            }
        }
    }

    System.Collections.IEnumerator UpdateTime()
    {
        // A single one-second wait object is reused on every tick.
        UnityEngine.WaitForSeconds updateDelay = new UnityEngine.WaitForSeconds(1.0f);

        while (TimerActive)
        {
            // Seconds are truncated toward zero, so 2.9 seconds left shows as 2.
            TimeRemaining = (int)(EndTime - DateTimeService.Current.UtcNow).TotalSeconds;
            yield return updateDelay;
        }
    }
}
