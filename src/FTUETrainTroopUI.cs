/*
 * Serves as a bindable model for a tutorial troop-training panel. Awake turns the serialized def
 * name into a DataID and looks up both the combat unit and its static TroopDef. It then applies
 * the serialized training count. Properties go through SetProperty so bound views are notified of
 * changes. Changing the troop or the count recomputes TrainingTime as count times the unit's
 * training time and announces all four currency costs. GetCost derives each cost from the unit's
 * TrainingCosts scaled by the count.
 */
using System.Collections.Generic;
using GameClient;
using GameShared;
using GameShared.Combat;
using Turbine;
using Turbine.Unity;
using UnityEngine;

/// <summary>
/// Holds data specific to a training action for FTUE
/// </summary>
public class FTUETrainTroopUI : NotificationMonoBehaviour
{
    private int trainingCount = 1;

    [SerializeField]
    private string troopDefname;
    [SerializeField]
    private int trainCount;

    private ICombatUnit focusTroop;
    private TroopDef focusTroopDef;
    private int trainingTime;
    private int focusTroopCount;

    private List<ItemQuantity> costs = new List<ItemQuantity>();

    private TroopEntry focusTroopEntry;

    private void Awake()
    {
        var id = DataID.GetOrCreate(troopDefname);
        // FocusTroop must be assigned before TrainingCount changes, because the TrainingCount
        // setter reads FocusTroop.TrainingTime.
        FocusTroop = ServiceProvider.Current.GetRequiredService<GameShared.TroopLookupService>().GetCombatUnitForID(id);
        FocusTroopDef = StaticDataProvider.Get<TroopTable>().Get(id);

        TrainingCount = trainCount;
    }

	public ICombatUnit FocusTroop
	{
        get { return focusTroop; }
		set
		{
            if(SetProperty(ref focusTroop, value))
            {
                // Assigning Costs also raises the currency change notices through its setter.
                Costs = FocusTroop.TrainingCosts;
                // For example, a count of 3 and a per-unit time of 20 give a TrainingTime of 60.
                TrainingTime = (this.TrainingCount * this.FocusTroop.TrainingTime);
			}
		}
	}

	public TroopDef FocusTroopDef
	{
		get { return focusTroopDef; }
        set { SetProperty(ref focusTroopDef, value); }
	}

	public int TrainingTime
	{
		get { return trainingTime; }
        set { SetProperty(ref trainingTime, value); }
	}

    /// <summary>
    /// Number of troops this UI instance is training
    /// </summary>
    public int TrainingCount
    {
        get { return trainingCount; }
        set
        {
            if(SetProperty(ref trainingCount, value))
            {
				TrainingTime = (this.TrainingCount * this.FocusTroop.TrainingTime);
                RaiseCurrencyChanges();
            }
        }
    }

    public int FocusTroopCount
    {
        get { return focusTroopCount; }
        set { SetProperty(ref focusTroopCount, value); }
    }

    /// <summary>
    /// Contains the cost of training troops. (potentially an array)
    /// </summary>
    private List<ItemQuantity> Costs
    {
        get { return costs; }
        set
        {
            costs = value;
            RaiseCurrencyChanges();
        }
    }

    private long GetCost(DataID item)
    {
        for (int i = 0; i < Costs.Count; i++)
        {
            if (item == Costs[i].Item)
            {
                // TrainingCount is widened to long, so the product is computed in 64 bits. For
                // example, a quantity of 500 at a count of 3 gives 1500.
                return (Costs[i].Quantity * (long)TrainingCount);
            }
        }
        // A currency that is not in the troop's cost list costs nothing.
        return 0;
    }

    public long FoodCost
    {
        get { return GetCost(ReservedDataID.CurrencyFood); }
    }

    public long WoodCost
    {
        get { return GetCost(ReservedDataID.CurrencyWood); }
    }

    public long IronCost
    {
        get { return GetCost(ReservedDataID.CurrencyIron); }
    }

    public long StoneCost
    {
        get { return GetCost(ReservedDataID.CurrencyStone); }
    }

    public TroopEntry FocusTroopEntry
	{
		get { return focusTroopEntry; }
        private set { SetProperty(ref focusTroopEntry, value); }
	}

    /// <summary>
    /// These strings must match the cost property names exactly, or bound views will not refresh.
    /// </summary>
    private void RaiseCurrencyChanges()
    {
        RaisePropertyChanged("FoodCost");
        RaisePropertyChanged("WoodCost");
        RaisePropertyChanged("IronCost");
        RaisePropertyChanged("StoneCost");
    }
}
