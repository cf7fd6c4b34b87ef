/*
 * Builds the profile statistics lists from the player's property values. InitializeTotals loads
 * the static tables, keeps only calculations with a positive DisplayOrder sorted in ascending
 * order, and RefreshTotal rebuilds four bound lists from them. Each nonzero calculation total goes
 * to PropertyListTotal, and each nonzero driver property of that calculation goes to the
 * allegiance, equipment or research list by its buff source. Start runs the first full setup, and
 * every OnEnable refreshes the lists when the panel is shown again.
 */
using System;
using Turbine;
using Turbine.Unity.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Unity.Styling;
using GameShared;
using GameClient;
using Logger = Turbine.Logging.LogManager;
using System.Collections.Generic;

public class ProfileStatsManager : NotificationMonoBehaviour
{

    #region Private data members

    private PropertyTable propTable;
	private PropertyModel propModel;
	private CalculationTable calcTable;
    /// <summary>
    /// Starts empty so a refresh before Start has nothing to loop over; Unity calls OnEnable before
    /// Start on first activation, while propModel is still null.
    /// </summary>
    private List<Calculation> orderedCalcList = new List<Calculation>();

	#endregion

	#region Public properties

	//Bindings
	private NotifyList<PropertyAmount> propertyListTotal = new NotifyList<PropertyAmount>();
	public NotifyList<PropertyAmount> PropertyListTotal
	{
		get
		{
			return propertyListTotal;
		}
		set
		{
			this.SetProperty(ref propertyListTotal, value);
		}
	}

	private NotifyList<PropertyAmount> propertyListAllegiance = new NotifyList<PropertyAmount>();
	public NotifyList<PropertyAmount> PropertyListAllegiance
	{
		get
		{
			return propertyListAllegiance;
		}
		set
		{
			this.SetProperty(ref propertyListAllegiance, value);
		}
	}

	private NotifyList<PropertyAmount> propertyListEquipment = new NotifyList<PropertyAmount>();
	public NotifyList<PropertyAmount> PropertyListEquipment
	{
		get
		{
			return propertyListEquipment;
		}
		set
		{
			this.SetProperty(ref propertyListEquipment, value);
		}
	}

	private NotifyList<PropertyAmount> propertyListResearch = new NotifyList<PropertyAmount>();
	public NotifyList<PropertyAmount> PropertyListResearch
	{
		get
		{
			return propertyListResearch;
		}
		set
		{
			this.SetProperty(ref propertyListResearch, value);
		}
	}


	#endregion
	private void Start()
	{
		InitializeTotals();
	}

    // Whenever the panel is redisplayed
    private void OnEnable()
    {
		RefreshTotal();
    }

	private void RefreshTotal()
	{
		PropertyListTotal.Clear();
		PropertyListAllegiance.Clear();
		PropertyListEquipment.Clear();
		PropertyListResearch.Clear();

	    foreach (Calculation calcAttr in orderedCalcList)
		{
		    var ptDID = calcAttr.DID;
            double value = propModel.GetValueForProperty(ptDID);
			// A zero total hides the calculation and also skips all of its drivers.
			if (value == 0)
			{
				continue;
			}
			PropertyAmount amt = new PropertyAmount();
			amt.Amount = value;
            // The row's label data comes from the calculation's ClientDataProperty, not from the
            // calculation's own ID.
            amt.PropertyStaticData = propTable.Get(calcTable.GetCalculationByDID(ptDID).ClientDataProperty);
			PropertyListTotal.Add(amt); 
            foreach (var propDID in calcAttr.DriverProperties)
		    {
                value = propModel.GetValueForProperty(propDID);
                // Drivers are read separately for each calculation, so a driver shared by two
                // calculations is listed once per calculation.
                if (value != 0)
                {
                    var driverAmt = new PropertyAmount{Amount = value, PropertyStaticData = propTable.Get(propDID)};
                    AddToAppropriateList(driverAmt);
                }
		    }
        }
		// The list objects are cleared and refilled in place, so their property changes are raised
		// by hand.
		RaisePropertyChanged("PropertyListTotal");
		RaisePropertyChanged("PropertyListAllegiance");
		RaisePropertyChanged("PropertyListEquipment");
		RaisePropertyChanged("PropertyListResearch");
	}

	private void AddToAppropriateList(PropertyAmount propAmount)
	{
	    if (propAmount.PropertyStaticData == null)
	    {
	        return;
	    }
	    // The Chat, Skill and ItemAffix sources, and any source without a case, are left out of
	    // every list.
	    switch (propAmount.PropertyStaticData.BuffSource)
	    {
            case PropertyBuffSourceType.Chat:
            case PropertyBuffSourceType.Skill:
            case PropertyBuffSourceType.ItemAffix:
                break;
            case PropertyBuffSourceType.Alliance:
                PropertyListAllegiance.Add(propAmount);
                break;
            case PropertyBuffSourceType.Equipment:
                PropertyListEquipment.Add(propAmount);
                break;
            case PropertyBuffSourceType.Research:
                PropertyListResearch.Add(propAmount);
                break;
        }
	}

	private void InitializeTotals()
	{
		propTable = StaticDataProvider.Get<PropertyTable>();
		propModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();
		calcTable = StaticDataProvider.Get<CalculationTable>();

        orderedCalcList = calcTable.GetCalculations();
	    // A DisplayOrder of zero or below keeps a calculation off the profile.
	    orderedCalcList.RemoveAll(a => a.DisplayOrder <= 0f);
	    orderedCalcList.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));

		RefreshTotal();
    }
    
}
