/*
 * Boost center category whose boost is a temporary item placed in a fixed inventory slot. Init
 * looks up the granted item from the category and lets CommonSetup collect the items that grant it
 * into that slot. It then reads the timer from inventory and listens for inventory updates to keep
 * it current. The end time comes from the buff end time of the matching inventory item, and the
 * full duration is taken as two days.
 */
using GameShared;
using Turbine;
using System;
using System.Collections.Generic;
using Turbine.ComponentModel;

public class BoostCategoryEntry_ItemBox : BoostCategoryEntry
{
	private Item grantedTempItem;
	
	private ICommand boostCategoryCommand; public ICommand BoostCategoryCommand { get { if (boostCategoryCommand == null)  boostCategoryCommand = new RelayCommand(arg => OpenBoostEntryPanel()); return boostCategoryCommand; } }
	
	public BoostCategoryEntry_ItemBox() : base()
	{
	}

	public override void Init(BoostCenterCategory boostCategory)
	{
		base.Init(boostCategory);
		
		ItemTable itemData = StaticDataProvider.Get<ItemTable>();
		try
		{
			//There should be only one item per ItemBox category
			DataID ownerDID = DataID.GetOrCreate(Category.ItemGainedDID);
			// If the lookup fails, grantedTempItem stays null and no handler is attached, yet
			// initialized is still set, so later refreshes do nothing.
			if (itemData.TryGet(ownerDID, out grantedTempItem))
			{
				CommonSetup(itemData.GetAllItemsForItemGainInTempSlot(ownerDID, Category.TempItemGainedSlot));
				bonusDID = DataID.GetOrCreate((long)grantedTempItem.DID);
				UpdateTempGrantedInventoryItem();
				invCache.InventoryUpdated += InventoryCache_InventoryUpdated;
			}
			initialized = true;
		}
		catch (System.Exception  e)
		{
			log.Error(e.ToString());
		}
	}

	void OnDestroy()
	{
		try
		{
			//Cleanup event handlers when destroyed
			if( grantedTempItem!=null)
				invCache.InventoryUpdated -= InventoryCache_InventoryUpdated;
		}
		catch (System.Exception  e)
		{
			log.Error(e.ToString());
		}
	}
	void OnEnable()
	{
		if (initialized)
			UpdateTempGrantedInventoryItem();
	}

	private void InventoryCache_InventoryUpdated(object sender, InventoryUpdatedEventArgs args)
	{
		if (grantedTempItem == null)
		{
			invCache.InventoryUpdated -= InventoryCache_InventoryUpdated;
			return;
		}
		
		// Only updates to the bag the granted item lives in matter, and the event's own contents
		// are used instead of re-reading the cache.
		if (args.BagType == grantedTempItem.DefaultBag)
			UpdateTempGrantedInventoryItem(args.BagContents);
	}

	private void UpdateTempGrantedInventoryItem(IList<InventoryItem> inventoryItems = null)
	{
		if (grantedTempItem == null)
			return;

		if (inventoryItems == null)
		{
			inventoryItems = invCache.GetItems((long)grantedTempItem.DefaultBag);
		}
		
		// The first item with the bonus DID in the category's slot wins; if none matches, the
		// previous EndTime is kept.
		foreach (var invItem in inventoryItems)
		{
			if ((invItem.item_def == (long)bonusDID) && (invItem.slot == Category.TempItemGainedSlot))
			{
				//this is a timed bonus - just set end time off the buff
				EndTime = invItem.buff_end_time;
				// With this fixed two-day duration, 36 hours left gives a TimeRatio of 36 / 48 =
				// 0.75.
				originalDuration = TimeSpan.FromDays(2);
				TimeRemaining = EndTime - DateTimeService.Current.UtcNow;
				return;
			}
		}

	}
}
