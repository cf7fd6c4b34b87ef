/*
 * Holds one store catalog entry as a bindable property and resolves its Item from the static item
 * table whenever the entry changes. It also exposes a command that buys one unit of that entry.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Bindings;
using Turbine.Threading.Deferrable;

using GameClient;
using GameShared;


public class CatalogEntryManager : NotificationMonoBehaviour {

	protected Turbine.Logging.ILogger Log;

	private StoreItemEntry catalogEntry;
	public StoreItemEntry CatalogEntry
	{ 
		get { return catalogEntry;}
		set
		{
			// ItemEntry is recomputed only when SetProperty reports a real change, and assigning
			// null clears it.
			if( SetProperty ( ref catalogEntry, value, "CatalogEntry"))
			{
				ItemEntry = ( CatalogEntry != null ) ? 
					StaticDataProvider.Get<ItemTable>().Get(CatalogEntry.Item) : null;
			}
		}
	}

	private Item itemEntry;
	public Item ItemEntry
	{ 
		get { return itemEntry;}
		set { SetProperty ( ref itemEntry, value, "ItemEntry");}
	}

	private void Start() {
	}
	private ICommand purchaseItemCommand;
	public ICommand PurchaseItemCommand
	{
		get
		{
			if( purchaseItemCommand == null)
			{
				// The command is built on first access and reused, so every binding shares one
				// instance.
				purchaseItemCommand = new PromiseCommand(  (arg) => {
					return PurchaseItem(); 
				});
			}
			return purchaseItemCommand;
		}
	}

	void Awake ()
	{
		Log = Turbine.Logging.LogManager.GetLogger<ResourcePanelItem>();
	}

	private IPromise PurchaseItem()
	{
		// Buys a quantity of 1 and returns the purchase promise, so the command can track
		// completion.
		return PurchaseUtils.PurchaseItemDeferred( CatalogEntry, 1, false );
	}

}
