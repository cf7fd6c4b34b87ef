/*
 * Boost center category for harvest boosts, where several items can grant the same boost and are
 * told apart by the building they boost. Init gathers every item of the category's item type whose
 * BoostBuilding matches the category's building, then hands them to CommonSetup. initialized is
 * set only if that whole step runs without throwing. The command opens a harvest selection dialog
 * built around the first associated item.
 */
using GameShared;
using GameClient;
using Turbine;
using System;
using System.Collections.Generic;
using Turbine.ComponentModel;
using Turbine.Collections;

public class BoostCategoryEntry_HarvestBoost : BoostCategoryEntry
{
	private ICommand boostCategoryCommand; public ICommand BoostCategoryCommand { get { if (boostCategoryCommand == null)  boostCategoryCommand = new RelayCommand(arg => OpenHarvestBoostPanel()); return boostCategoryCommand; } }

	public BoostCategoryEntry_HarvestBoost() : base()
	{
	}

	public override void Init(BoostCenterCategory boostCategory)
	{
		base.Init(boostCategory);
		
		ItemTable itemData = StaticDataProvider.Get<ItemTable>();
		try
		{
			//Can't just get the entry as more than one item can give the HarvestBoost
			List < Item > items = new List<Item>();

			DataID boostBuilding = DataID.GetOrCreate(Category.BoostBuilding);
			var itemList = itemData.GetAllItemsForItemType(Category.ItemType);
			// A null result leaves the list empty, so CommonSetup still clears any earlier items.
			if (itemList != null)
			{
				foreach (var item in itemList)
				{
					if(item.BoostBuilding == boostBuilding)
					{
						items.Add(item);
					}
				}
			}
			
			CommonSetup(items);
			initialized = true;
		}
		catch (Exception  e)
		{
			log.Error(e.ToString());
		}
			
	}

	private void OpenHarvestBoostPanel()
	{
		if (Category.SoPIncompatible && SeatOfPowerError())
			return;

		PanelOptions buyPanelOptions = new PanelOptions();
		buyPanelOptions.panelType = PanelType.BoostHarvestSelectionDialog;

		BoostEntryItem entryItem = null;
		// Both branches break, so only the first associated item is used, together with its store
		// entry if it has one; an empty list opens nothing.
		foreach(var item in AssociatedItems)
		{
			StoreItemEntry storeEntry;
			if (AssociatedStoreItems.TryGetValue(item.DID, out storeEntry))
			{
				entryItem = new BoostEntryItem(item,storeEntry);
				break;
			}
			else
			{
				BoostEntryItem noStoreItem = new BoostEntryItem(item,null);
				entryItem = noStoreItem;
				break;
			}
		}
		
		if (entryItem != null)
		{
			var boostPanel = new BoostHarvestSelection();
			var parameters = new BoostHarvestSelection.BoostHarvestSelectionParameters();
			parameters.EntryItem = entryItem;
			parameters.Category = Category;
			
			buyPanelOptions.DataContext = boostPanel;
			buyPanelOptions.ModelInitArg = parameters;
			
			// Queued rather than pushed onto the panel stack as OpenBoostEntryPanel does; the
			// selection model receives the parameters as its init argument.
			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(buyPanelOptions);
		}
	}
}
