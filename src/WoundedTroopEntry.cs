/*
 * One row of wounded troops of a single type. It holds the troop definition, the wounded total and
 * a Current selection clamped to 0..Total. It offers increment and decrement commands and opens a
 * dismiss dialog for itself. A change to Current calls the owning TroopHealManager's UpdateValues.
 * Entries sort by descending HealingPriority.
 */
using GameShared.Combat;
using GameClient;
using Turbine;
using Turbine.Unity;
using Turbine.ComponentModel;
using UnityEngine;
using System;
using GameShared;

public class WoundedTroopEntry : NotificationObject, IComparable{

	private TroopDef troopStaticData;
	public TroopDef TroopStaticData { 
		get { return troopStaticData; }
		set {SetProperty (ref troopStaticData,value);}
	}

	private int total;
	public int Total { 
		get { return total; }
		set { SetProperty (ref total, value); }
	}

	private int current;
	public int Current { 
		get { return current; }
		set { 
				// Example: with Total 5, setting 7 stores 5 and setting -1 stores 0. At a bound,
				// increment or decrement changes nothing, and the manager is called only when
				// SetProperty reports a change.
				var newValue = Mathf.Clamp(value, 0, Total);
				if ( SetProperty(ref current, newValue) ) {
					troopHealManager.UpdateValues();
				}
			}
	}

	private int maxHealingCapacity;
	public int MaxHealingCapacity {
		get { return maxHealingCapacity; }
		set { SetProperty (ref maxHealingCapacity, value); }
	}

	private TroopHealManager troopHealManager;

	public WoundedTroopEntry(TroopDef tDef,int total, TroopHealManager manager,  int currentSelected){
		TroopStaticData = tDef; 
		Total = total;
		// The field is written directly because troopHealManager is not assigned yet. As a result,
		// currentSelected is stored without clamping and the manager is not notified.
		current = currentSelected;
		troopHealManager = manager;
		
	}	
	void OnEnable () {
		PropertyModel propertyModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();
		// The cast to int drops any fractional part of the property value.
		MaxHealingCapacity = (int)propertyModel.GetValueForProperty(GameShared.ReservedDataID.Driven_WoundedCapacity);
	}
 
	private ICommand incrementCurrent;
	public ICommand IncrementCurrent {
		get {
			if( incrementCurrent == null ) {
				incrementCurrent = new RelayCommand(
					arg => {
						Current++;
					}
				);
			}
			
			return incrementCurrent;
		}
	}

	private ICommand decrementCurrent;
	public ICommand DecrementCurrent {
		get {
			if( decrementCurrent == null ) {
				decrementCurrent = new RelayCommand(
					arg => {
						Current--;
					}
				);
			}
			
			return decrementCurrent;
		}
	}

	private ICommand openDismissCommand;
	public ICommand OpenDismissCommand {
		get {
			if( openDismissCommand == null ) {
				openDismissCommand = new RelayCommand(
					arg => { OpenDismiss(); }
				);
			}
			
			return openDismissCommand;
		}
	}

	void OpenDismiss ()
	{
		var dialog = new WoundedTroopDismissDialog ();
	    // The dialog's Initialize casts its argument to WoundedTroopEntry, so this entry is passed
	    // along with the dialog.
	    DialogUtils.SliderDialog(dialog, this);
	}

	public int CompareTo(object obj)
	{
		WoundedTroopEntry casted = obj as WoundedTroopEntry;
		// Higher HealingPriority sorts first. Equal priorities compare as equal, so their order
		// is unspecified.
		if (TroopStaticData.HealingPriority > casted.TroopStaticData.HealingPriority)
			return -1;
		if (TroopStaticData.HealingPriority < casted.TroopStaticData.HealingPriority)
			return 1;
		return 0;
	}
		
}
