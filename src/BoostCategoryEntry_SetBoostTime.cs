/*
 * Boost center category whose boost is a timed entry in BoostModel. Init resolves the granted
 * boost DID and lets CommonSetup collect the items that grant it. It then reads the current boost
 * and re-reads it on every BoostModel update.
 */
using System;
using GameShared;
using Turbine;
using Turbine.ComponentModel;

public class BoostCategoryEntry_SetBoostTime : BoostCategoryEntry
{
	private BoostModelEntry boost;
	
	private ICommand boostCategoryCommand; public ICommand BoostCategoryCommand { get { if (boostCategoryCommand == null)  boostCategoryCommand = new RelayCommand(arg => OpenBoostEntryPanel()); return boostCategoryCommand; } }

	public BoostCategoryEntry_SetBoostTime() : base()
	{
	}

	public override void Init(BoostCenterCategory boostCategory)
	{
		base.Init(boostCategory);
		
		ItemTable itemData = StaticDataProvider.Get<ItemTable>();
		try
		{
			bonusDID = DataID.GetOrCreate(Category.BoostGrantedDID);
			CommonSetup(itemData.GetAllItemsForBoostGranted(bonusDID));
			BoostModel_Updated();
			BoostModel.Current.Updated += BoostModel_Updated;
			initialized = true;
		}
		catch (Exception e)
		{
			log.Error(e.ToString());
		}
	}

	void OnDestroy()
	{
		try
		{
			BoostModel.Current.Updated -= BoostModel_Updated;
		}
		catch (Exception e)
		{
			log.Error(e.ToString());
		}
	}
	void OnEnable()
	{
		if (initialized)
			BoostModel_Updated();
	}

	private void BoostModel_Updated()
	{
		// Without a matching boost, EndTime drops to MinValue, which marks the entry inactive.
		// Example: a boost running from 10:00 to 14:00 and read at 13:00 has 1 of 4 hours left,
		// which gives a TimeRatio of 0.25.
		if (BoostModel.Current.TryGetItemOfType(bonusDID, out boost))
		{
			EndTime = boost.EndTime;
			originalDuration = boost.EndTime - boost.StartTime;
			TimeRemaining = endTime - DateTimeService.Current.UtcNow;
		}
		else
		{
			EndTime = DateTime.MinValue;
		}
	}
}
