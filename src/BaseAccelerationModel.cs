/*
 * Backing data for an acceleration popup. It builds one entry for each owned generic speedup item,
 * sorted by speedup amount from smallest to largest, and picks a default entry and quantity
 * against the remaining time. Each TimeRemaining update recomputes the progress ratio, clears
 * panels at zero, and picks the default entry again after more than 60 seconds of countdown.
 * Subclasses supply FinishNowCommand, UseAccelerator and FinishNowCost, whose base versions return
 * null or 0.
 */
using GameClient;
using GameShared;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

/// <summary>
/// Base implementation of the acceleration UI logic/data. 
/// </summary>
public class BaseAccelerationModel : NotificationObject, IInitializable
{
    public static readonly IBindingTarget TimeRemainingProperty = PropertyBindingTarget.Register<BaseAccelerationModel>( "TimeRemaining" );
    protected BindingsCollection bindingsCollection;

    protected bool closeOnZeroTimeRemaining = true;

    string accelerationType;
    public string AccelerationType
    {
        // The field stores only the type suffix; the getter returns the localized text for
        // "ACCELERATE_" plus that suffix, for example ACCELERATE_X for type X.
        get { return LocalizationService.Current.Get(String.Format("ACCELERATE_{0}", accelerationType), true); }
        set { this.SetProperty(ref accelerationType, value); }
    }

    string targetName;
    public string TargetName 
    { 
        get { return this.targetName; }
        set { this.SetProperty(ref this.targetName, value); }
    }

    string actionDescription;
    public string ActionDescription 
    {
        get {return this.actionDescription;}
        set {this.SetProperty(ref this.actionDescription, value);}
    }

    string iconName;
    public string IconName
    {
        get { return this.iconName; }
        set { this.SetProperty(ref this.iconName, value); }
    }

    public List<AccelerationEntry> accelerators;
    
    public List<AccelerationEntry> Accelerators
    {
        get { return this.accelerators; }
        set 
        { 
            this.SetProperty(ref this.accelerators, value);
            this.NoAccelerators = this.Accelerators == null || this.Accelerators.Count == 0;
        }
    }

    private List<AccelerationEntry> acceleratorsToSort;

    /// <summary>
    /// It starts at int.MaxValue so that the first nonnegative TimeRemaining set while Accelerators
    /// exists triggers a reselect; for example, 500 gives MaxValue - 500 &gt; 60.
    /// </summary>
    int lastUpdated = int.MaxValue;
    int timeRemaining;
    public int TimeRemaining
    {
        get { return timeRemaining; }
        set
        {
            SetProperty(ref timeRemaining, value);
            // The int is divided by the float TotalTime, so this is float division: 300 remaining
            // of 1200 gives 1 - 0.25 = 0.75.
            TimeRatio = 1 - (TimeRemaining/TotalTime);

            // In case we die while looking at this popup!
            if (TimeRemaining <= 0 && closeOnZeroTimeRemaining)
            {
                // When time runs out, every panel on the stack is cleared, unless a subclass has
                // turned closeOnZeroTimeRemaining off.
                ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
            }

            //refresh the model if time changed substantially
            if (this.Accelerators != null && this.lastUpdated - TimeRemaining > 60)
            {
                SelectDefaultEntry();
                this.lastUpdated = TimeRemaining;
            }
        }
    }

    /// <summary>
    /// Every quantity and selection calculation reads time through this method, so a subclass can
    /// use a different time basis by overriding it.
    /// </summary>
    public virtual int TimeRemainingForCalculation()
    {
        return TimeRemaining;
    }


    float totalTime;
    public float TotalTime
    {
        get { return this.totalTime; }
        set { this.SetProperty(ref this.totalTime, value); }
    }

    protected long finishNowCost;

    float timeRatio;
    public float TimeRatio
    {
        get { return timeRatio; }
        set { SetProperty(ref timeRatio, value); }
    }

    AccelerationEntry selectedEntry;
    public AccelerationEntry SelectedEntry
    {
        get { return selectedEntry; }
        set { SetProperty(ref selectedEntry, value); }
    }


    StoreItemTable catTable;
    public StoreItemTable CatTable
    {
        get
        {
            if (catTable == null)
                catTable = StaticDataProvider.Get<StoreItemTable>();

            return catTable;
        }
    }

    int smallestUnit;
    private bool noAccelerators;

    /// <summary>
    /// Sets up the initial values for the model.  Must be called by every
    /// implementation of this class, before it sets its own values.
    /// </summary>
    public virtual void Initialize(object arg, object panelType)
    {
        InitAcceleratorList();
    }

    /// <summary>
    /// Set up the acceleration entries in the list
    /// </summary>
    protected virtual void InitAcceleratorList ()
    {
        // The working list is reused, and cleared when it already exists, so entries from an
        // earlier initialization are not sorted in again.
        if (this.acceleratorsToSort == null)
            this.acceleratorsToSort = new List<AccelerationEntry>();
        else
            this.acceleratorsToSort.Clear();
        
        NotifyList<ItemModelEntry> entries = ItemModel.Current.SortedItemEntries;

        for(int i=0; i<entries.Count; i++)
        {
            // Only items whose speedup type is the generic one become entries.
            if (entries[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Generic))
                this.AddAccelerationEntry(entries[i].ItemStaticData, this.acceleratorsToSort);
        }

        // The sort is ascending by speedup amount, which SelectDefaultEntry's tie-breaking relies
        // on when it walks the list in order.
        this.acceleratorsToSort.Sort( (x, y) => x.ItemEntry.ItemStaticData.SpeedupAmount.CompareTo( y.ItemEntry.ItemStaticData.SpeedupAmount ) );

        // Accelerators must already be non-null. It is not cleared here, so the sorted entries are
        // added after any entries it already holds.
        this.AppendSortedAccelerators();

        SelectDefaultEntry();

        RaisePropertyChanged("Accelerators");
        RaisePropertyChanged("FinishNowCommand");
        this.NoAccelerators = this.Accelerators == null || this.Accelerators.Count == 0;
    }

    protected void AddAccelerationEntry (Item item, List<AccelerationEntry> list)
    {
        AccelerationEntry accEntry = new AccelerationEntry ();
        // The entry is fully set up, including its model binding, before the ownership check, and
        // it is simply not added when the player owns none.
        accEntry.ItemEntry = ServiceProvider.Current.GetRequiredService<ItemModel>().GetOrCreateItemEntry (item.DID, 0, 0);
        accEntry.AccelerationModel = this;

        if (accEntry.ItemEntry.Quantity < 1)
        {
            return;
        }
        
        list.Add (accEntry);
    }

    protected void SelectDefaultEntry()
    {
        if (SelectedEntry != null)
            SelectedEntry.IsSelected = false;
        SelectedEntry = null;
        // smallestUnit is reset so that SelectAcceleratorEntry tracks the smallest speedup amount
        // among the entries selected during this pass.
        smallestUnit = int.MaxValue;

        RaisePropertyChanged("TimeRemaining");
        RaisePropertyChanged("Accelerators");
        RaisePropertyChanged("FinishNowCommand");

        
        for (int i = 0; i < Accelerators.Count; i++)
        {
            AccelerationEntry entry = Accelerators[i];
            // MaxQuantity is 0 when none are owned, or when the time needed rounds up to zero;
            // such entries are skipped.
            entry.UpdateQuantities();

            if (entry.MaxQuantity == 0)
            {
                continue;
            }

            // Selection rules: the first usable entry is taken, then another entry replaces it if
            // the current choice exceeds the remaining time and the entry is smaller, or if the
            // entry fits the time and is larger. Example: with 500 remaining and amounts 60, 300,
            // 3600, 60 is taken first, 300 replaces it, and 3600 does not fit, so 300 stays.
            if (SelectedEntry == null)
            {
                SelectAcceleratorEntry(entry);
                continue;
            }

            // There is a selection, and Timer < selectionTime, and selection > entry
            if (SelectedEntry.ItemEntry.ItemStaticData.SpeedupAmount > TimeRemainingForCalculation()
                && entry.ItemEntry.ItemStaticData.SpeedupAmount < SelectedEntry.ItemEntry.ItemStaticData.SpeedupAmount)
            {
                SelectAcceleratorEntry(entry);
            }

            // There is a selection, and Timer >= entryTime,
            else if (entry.ItemEntry.ItemStaticData.SpeedupAmount <= TimeRemainingForCalculation())
            {
                 if (entry.ItemEntry.ItemStaticData.SpeedupAmount > SelectedEntry.ItemEntry.ItemStaticData.SpeedupAmount)
                {
                    SelectAcceleratorEntry(entry);
                }
            }

        }
        
        if (SelectedEntry == null)
        {
            return;
        }
        
        // Only decrement if we are adding more than is actually needed
        if (SelectedEntry.TotalTime > TimeRemainingForCalculation() 
            && SelectedEntry.Quantity > 1
            && SelectedEntry.ItemEntry.ItemStaticData.SpeedupAmount != smallestUnit)
        {
            SelectedEntry.Quantity--;
        }
    }

    private void AppendSortedAccelerators()
    {
        //the accelerators have been sorted,
        //append them to the end of the list
        for (int i = 0; i < this.acceleratorsToSort.Count; i++)
            Accelerators.Add(this.acceleratorsToSort[i]);
    }

    public void SelectAcceleratorEntry(AccelerationEntry target)
    {
        // smallestUnit only ever decreases until SelectDefaultEntry resets it.
        if (target.ItemEntry.ItemStaticData.SpeedupAmount < smallestUnit)
        {
            smallestUnit = target.ItemEntry.ItemStaticData.SpeedupAmount;
        }
        
        if (SelectedEntry != null)
            SelectedEntry.IsSelected = false;
        // Selecting the current entry again deselects it and leaves no selection.
        if (target == SelectedEntry)
            SelectedEntry = null;
        else
        {
            SelectedEntry = target;
            // Setting IsSelected to true makes the entry recalculate its quantities and scroll the
            // list to itself.
            SelectedEntry.IsSelected = true;
        }
    }

    public virtual ICommand FinishNowCommand
    { 
        get
        {
            return null;
        }
    }

    public virtual IPromise UseAccelerator(DataID itemDID, int quantity, AccelerationEntry accEntry)
    {
        return null;
    }

    public virtual long FinishNowCost
    {
        // The base getter always returns 0, although the setter still stores the value and raises
        // a change notice.
        get { return 0; }
        set { this.SetProperty(ref this.finishNowCost, value); }
    }

    public bool NoAccelerators 
    {
        get { return this.noAccelerators; }
        set { this.SetProperty(ref this.noAccelerators, value); }
    }
}
