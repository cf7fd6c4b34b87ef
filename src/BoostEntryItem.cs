/*
 * One row in a boost panel, pairing an item definition with the player's inventory entry for it
 * and, when the item can be bought, its store entry. Setting ItemInData fetches the matching
 * inventory entry, and owned rows watch its Quantity so the parent list refreshes when the last
 * one is used. Using an owned row consumes one and closes the panel. Buying goes through a gold
 * confirmation dialog and then takes one of two paths. Items that grant a set-time boost are
 * applied directly through the boost service, with an extra confirmation when a boost of that type
 * is already active, while other items are purchased and then the boost model is updated.
 */
using GameShared;
using GameClient;
using System;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

public class BoostEntryItem : DisposableNotificationObject, IListViewItem
{
	private ListView parentListView                        ; public ListView ParentListView { get { return parentListView; } set { parentListView = value; } }

	private ILogger logger;
	
	/// <summary>
	/// Changing the item replaces ItemInInventory with the inventory entry for the new DID.
	/// </summary>
	private Item    itemInData             ; public Item            ItemInData   { get { return itemInData;        } set { if (SetProperty(ref itemInData  , value, "ItemEntry"      )) ItemInInventory = ServiceProviderExtensions.GetRequiredService<ItemModel>(Turbine.ServiceProvider.Current).GetOrCreateItemEntry(ItemInData.DID );  } }
	/// <summary>
	/// Removing the handler before adding it keeps this row to at most one subscription. In the
	/// constructor StoreItem is still null when this runs, so there the subscription depends only
	/// on a nonzero Quantity.
	/// </summary>
	private ItemModelEntry itemInInventory ; public ItemModelEntry ItemInInventory { get { return itemInInventory;   } set { SetProperty(ref itemInInventory, value , "ItemInInventory" ); if (ItemInInventory.Quantity != 0 && StoreItem == null) { ItemInInventory.PropertyChanged -= ItemInInventory_PropertyChanged; ItemInInventory.PropertyChanged += ItemInInventory_PropertyChanged; } } }
	private StoreItemEntry storeItem;        public StoreItemEntry StoreItem { get { return storeItem; } set { SetProperty(ref storeItem, value, "StoreItem"); } }

	public BoostEntryItem(Item item, StoreItemEntry storeEntry)
	{
		logger = LogManager.Current.GetLogger<BoostEntryItem>();
		ItemInData = item;
		StoreItem = storeEntry;
	}

	private void ItemInInventory_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// The parent list is refreshed only when Quantity drops to zero; other property changes
		// are ignored.
		if (e.PropertyName != "Quantity")
			return;
		
		if (((ItemModelEntry)sender).Quantity != 0)
			return;
		
		ParentListView.Refresh ();
	}

	private ICommand useItemCommand; public ICommand UseItemCommand { get { if (useItemCommand == null)  useItemCommand = new RelayCommand(arg => UseItem()); return useItemCommand; } }
	public void UseItem()
	{
		// The panel is popped whatever TryUseItem reports.
		ItemInInventory.TryUseItem(1);

		//Close the buy panel.
		PanelViewService.Current.PanelViewStack.PopPanel();
	}

	private ICommand getandUseItemCommand; public ICommand GetAndUseItemCommand { get { if (getandUseItemCommand == null)  getandUseItemCommand = new RelayCommand(arg => OpenConfirmBuyAndUseNow()); return getandUseItemCommand; } }
	private void OpenConfirmBuyAndUseNow()
	{
		if (!PurchaseUtils.CanAfford(ItemInData, 1))
		{
			PurchaseUtils.HandleNotEnoughGold();
			return;
		}
		
		var title = LocalizationService.Current.Get(ItemInData.Name);
		var description = string.Format(LocalizationService.Current.Get("GOLDSPEND_BUYTHIS"),StoreItem.GoldCost,LocalizationService.Current.Get(ItemInData.Name));
		
		// Items that grant a set-time boost skip the purchase and go through
		// ConfirmSetBoostTimeForGold; every other item is bought and then used through
		// GetAndUseItemDeferred.
		if (ItemInData.BoostGranted != DataID.Invalid)
		{
			var args = new UseItemArgs();
			args.Item = ItemInData.DID;
			PromiseCommand promiseCommand = new PromiseCommand(arg => {
				return ConfirmSetBoostTimeForGold(args);
			});
			DialogUtils.ConfirmGoldSpendDialog(title,description,promiseCommand);
			return;
		}
		
		PromiseCommand promise = new PromiseCommand(arg => {
			return GetAndUseItemDeferred();
		});
		DialogUtils.ConfirmGoldSpendDialog(title,description,promise);
	}
	
	private IPromise GetAndUseItemDeferred()
	{
		// Guards the split made in OpenConfirmBuyAndUseNow, so set-time boost items never reach
		// the purchase path.
		if (ItemInData.BoostGranted != DataID.Invalid)
		{
			throw new System.Exception("Attempting to Get and Use a SetBoostTime boost; should be applying them directly with ConfirmSetBoostItemForGold");
		}

		return PurchaseUtils.PurchaseItemDeferred(StoreItem,1).Then(() => {
			
			//Refresh the UI - Assume that we should have gained the boost we just bought... because we should...
			ServiceProviderExtensions.GetRequiredService<BoostModel>(Turbine.ServiceProvider.Current).Update(this, EventArgs.Empty);
			
			//close Buy Panel
			PanelViewService.Current.PanelViewStack.PopPanel();
		});
	}

	private IPromise ConfirmSetBoostTimeForGold(UseItemArgs args)
	{
		var boostModel = ServiceProviderExtensions.GetRequiredService<BoostModel>(Turbine.ServiceProvider.Current);
		BoostModelEntry activeBoostModelEntry = null;
		// A boost counts as active only if one of this type exists and reports IsActive.
		var activeBoost = boostModel.TryGetItemOfType(ItemInData.BoostGranted,out activeBoostModelEntry) && activeBoostModelEntry.IsActive;
		var goldCost = PurchaseUtils.GetCostFromItemTable((long)ItemInData.DID);

		if (activeBoost)
		{
			//show a dialog confirming that this will overwrite the existing boost
			var deferred = new Turbine.Threading.Deferrable.Deferred();
			var desc = string.Format(LocalizationService.Current.Get("BOOST_USE_REPLACE_CONFIRM"),LocalizationService.Current.Get(ItemInData.Name));
			var title = LocalizationService.Current.Get(ItemInData.Name);
			var cta = LocalizationService.Current.Get("BUTTON_USE");
			DialogUtils.ConfirmDialog(
				desc,
				null,
				null,
				title,
				cta,
				null,
				null,
				()=> ApplySetBoostTimeForGoldDeferred(args,activeBoost,boostModel,activeBoostModelEntry,goldCost).Then(() => deferred.Succeed()),
				()=> deferred.Fail(new System.OperationCanceledException()),
				PanelType.ConfirmDialog);
			return deferred.Promise;
		}
		else
		{
			return ApplySetBoostTimeForGoldDeferred(args,activeBoost,boostModel,activeBoostModelEntry,goldCost);
		}
	}
	
	private IPromise ApplySetBoostTimeForGoldDeferred(UseItemArgs args,bool existingBoost,BoostModel boostModel,BoostModelEntry activeBoostModelEntry,int goldCost)
	{
		var scheduler = ServiceProviderExtensions.GetRequiredService<IUnityTaskScheduler>(Turbine.ServiceProvider.Current);
		var invCache = ServiceProviderExtensions.GetRequiredService<InventoryCache>(Turbine.ServiceProvider.Current);
		
		var boostService = ServiceProviderExtensions.GetRequiredService<BoostServiceClient.BoostService>(Turbine.ServiceProvider.Current);
		// Passes the active boost's ID when an existing boost is being replaced, and 0 otherwise.
		return boostService.BoostDeferred(ItemInData.DID,true,existingBoost ? activeBoostModelEntry.ID : 0)
			.Then(scheduler,(GameShared.InventoryResponse invResponse)=>
			{
				invCache.UpdateInventory(invResponse);
				
				AnalyticEventUtils.UseBoost(args, ItemInData, goldCost);
				PanelViewService.Current.PanelViewStack.PopPanel();
				
				PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new ItemUsedNotificationModel(ItemInData,1));
			}).Catch((System.Exception exc) => {				
				//log error and share with player
				logger.Error("Unable to use [{0}] of item [{1}]! \n{2}",
				             args.Quantity,args.Item.Name,exc);
				CommonErrorHandler.Handle(exc);
				
				// After the error is handled, the boost model is updated again.
				boostModel.Update(this, EventArgs.Empty);
			});
	}
	
	public void OnDispose()
	{
		// Removes the Quantity handler that the ItemInInventory setter may have added.
		ItemInInventory.PropertyChanged -= ItemInInventory_PropertyChanged;
	}
}
