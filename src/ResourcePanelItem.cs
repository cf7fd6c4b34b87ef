/*
 * A list row model for one resource-granting item. Building it looks up the item's store entry and
 * the player's inventory entry for that item. For an item that is not in the store but is owned,
 * it watches the owned quantity and refreshes the parent list when it reaches zero, so the
 * filtering generator can drop the row. Its commands open the use dialog, or ask for a gold
 * purchase confirmation and then buy and use one.
 */
using System;
using System.ComponentModel;
using UnityEngine.Purchasing;
using Turbine;
using Turbine.ComponentModel;
using GameShared;
using GameClient;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity;

/// <summary>
/// Resource panel item.
/// </summary>
public class ResourcePanelItem : NotificationObject, IListViewItem, IDisposable
{
	#region Member variables
	private ListView parentListView;
	private Item itemInData;
	private ItemModelEntry itemInInventory;
	private StoreItemEntry storeItem;
	#endregion
	
	#region Constructor
	public ResourcePanelItem(Item item)
	{
		ItemInData = item;
	}
	#endregion
	
	#region Properties
	protected static ILogger Log
	{
		get { return LogManager.GetLogger<ResourcePanelItem>(); }
	}
	
	public ListView ParentListView
	{
		get { return parentListView; }
		// Must be set before the owned quantity can reach zero, because the quantity handler
		// refreshes this list.
		set { parentListView = value; }
	}
	
	public Item ItemInData
	{
		get{return itemInData;}
		set{
			// The change is announced under the name ItemEntry, not ItemInData.
			if(SetProperty(ref itemInData, value, "ItemEntry"))
			{
				// StoreItem is assigned before ItemInInventory because the inventory setter checks
				// StoreItem to decide whether to watch the quantity.
				StoreItem = StaticDataProvider.Get<StoreItemTable>().GetEntryForItemDID(ItemInData.DID);

				ItemInInventory = ServiceProvider.Current.GetRequiredService<ItemModel>().GetOrCreateItemEntry(ItemInData.DID);
			}
		}
	}
	
	public ItemModelEntry ItemInInventory
	{
		get{return itemInInventory;}
		set{
			SetProperty(ref itemInInventory, value);
			
			// Watches only items that are owned and not in the store, the only rows that vanish
			// from the list when their quantity runs out.
			if(ItemInInventory.Quantity != 0 && StoreItem == null)
			{
				ItemInInventory.PropertyChanged += ItemInInventory_PropertyChanged;
			}
		}
	}
	
	public StoreItemEntry StoreItem
	{
		get{return storeItem;}
		set{SetProperty(ref storeItem, value);}
	}
	#endregion
	
	private void ItemInInventory_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if(e.PropertyName != "Quantity")
			return;

		// Any nonzero quantity is ignored; only reaching zero matters.
		if(((ItemModelEntry)sender).Quantity != 0)
			return;

		// Unsubscribes before refreshing, so the row stops watching once its item is used up.
		ItemInInventory.PropertyChanged -= ItemInInventory_PropertyChanged;
		ParentListView.Refresh();
	}

	#region Commands
	private ICommand useItemCommand = null;
	/// <summary>
	/// Command to use item in inventory
	/// </summary>
	public ICommand UseItemCommand
	{
		get{if(useItemCommand == null){useItemCommand = new RelayCommand(arg => this.UseItem());} return useItemCommand;}
	}
	
	private ICommand getandUseItemCommand = null;
	/// <summary>
	/// Command to buy and use item at once
	/// </summary>
	public ICommand GetAndUseItemCommand
	{
		get{if(getandUseItemCommand == null){getandUseItemCommand = new RelayCommand(arg => this.ConfirmGetAndUseItem());} return getandUseItemCommand;}
	}
	
	private ICommand confirmedGetAndUseItemCommand = null;
	/// <summary>
	/// Called if buying should happen
	/// </summary>
	public ICommand ConfirmedGetAndUseItemCommand
	{
		// Wrapped in a PromiseCommand so the purchase promise is passed back to the confirmation
		// dialog.
		get{if(confirmedGetAndUseItemCommand == null){confirmedGetAndUseItemCommand = new PromiseCommand(arg => this.GetAndUseItem());} return confirmedGetAndUseItemCommand;}
	}
	#endregion
	
	#region Command Functions
	/// <summary>
	/// Open the use item dialog
	/// </summary>
	public void UseItem()
	{
		ServiceProvider.Current.GetRequiredService<ItemModel>().OpenUseDialog(itemInInventory);
	}
	
	/// <summary>
	/// Ask the user if they want to buy this item
	/// </summary>
	private void ConfirmGetAndUseItem()
	{
		string itemName = GameClient.LocalizationService.Current.Get(ItemInData.Name);
		
		// GOLDSPEND_BUYTHIS takes the gold cost as its first argument and the localized item name
		// as its second.
		string text = string.Format(
			GameClient.LocalizationService.Current.Get("GOLDSPEND_BUYTHIS"), StoreItem.GoldCost, itemName);
		
		DialogUtils.ConfirmGoldSpendDialog(itemName, text, ConfirmedGetAndUseItemCommand);
	}
	
	/// <summary>
	/// Buys and uses the item
	/// </summary>
	public IPromise GetAndUseItem()
	{
		return PurchaseUtils.PurchaseItemDeferred(StoreItem, 1);
	}
	#endregion

	#region IDisposable implementation

	public void Dispose ()
	{
		// Removing a handler that was never added leaves a C# event unchanged, so this is fine for
		// rows that never subscribed.
		ItemInInventory.PropertyChanged -= ItemInInventory_PropertyChanged;
	}

	#endregion

}
