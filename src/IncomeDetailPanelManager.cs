/*
 * Shows the income details for one currency together with the buildings that produce it. When
 * enabled, it takes the currency entry from its Bindings data context, puts itself in that
 * context's place, then refreshes the currency's values and the list of producing buildings.
 * Setting a new non-null currency entry does the same refresh.
 */
using UnityEngine;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using GameShared;
using GameClient;

public class IncomeDetailPanelManager : NotificationMonoBehaviour 
{
	#region Member Variables
	private CurrencyModelEntry currencyEntry;
	private NotifyList<BuildingModelEntry> buildingList;
	#endregion
	
	#region Properties
	
	/// <summary>
	/// The current currency used to determine the income per second
	/// </summary>
	public CurrencyModelEntry CurrencyEntry 
	{
		get 
		{ 
			return currencyEntry; 
		}
		set 
		{ 
			// The refresh runs only when the value actually changes and is not null.
			if(SetProperty(ref currencyEntry, value) && currencyEntry != null)
			{
				CurrencyEntry.UpdateValues();
				UpdateBuildingList();
			}
		}
	}

	void Awake()
	{
		BuildingList = new NotifyList<BuildingModelEntry>();
	}
	
	void OnEnable()
	{
		Bindings bindings = this.GetComponent<Bindings>();
		
		// If the context is already this manager from an earlier enable, the swap is skipped and
		// the stored entry is kept.
		if(bindings.DataContext is CurrencyModelEntry)
		{
			CurrencyEntry = (CurrencyModelEntry)bindings.DataContext;
			
			bindings.DataContext = this;
		}

		// Refreshing here as well covers re-enables where the currency is unchanged, so the setter
		// did not refresh.
		if(CurrencyEntry != null)
		{
			CurrencyEntry.UpdateValues();
			UpdateBuildingList();
		}
	}
	#endregion
	
	public NotifyList<BuildingModelEntry> BuildingList
	{
		get{return buildingList;}
		set{SetProperty(ref buildingList, value);}
	}
	
	private void UpdateBuildingList()
	{
		// Finds the building type that produces this currency, then lists every building entry of
		// that type.
		DataID buildingDataID = StaticDataProvider.Get<BuildingTable>().GetProducingBuildingForCurrency(CurrencyEntry.CurrencyDID).DID;
		
		BuildingList = ServiceProvider.Current.GetRequiredService<GameClient.BuildingModel>().GetBuildingEntriesForDID(buildingDataID);
	}
}
