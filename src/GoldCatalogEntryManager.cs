/*
 * Wraps one gold store item for binding, records when it was set and exposes a purchase command.
 * CanPurchase always returns false, so the command stays disabled. Purchase only sends an
 * analytics event with the open time, logs an error and returns an already-successful promise.
 */
using System;
using GameShared;
using GameClient;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

public class GoldCatalogEntryManager : NotificationObject
{
	protected ILogger Log;

	public DateTime timeOpened;

	public GoldCatalogEntryManager(GoldStoreItem entry)
	{
		Log = LogManager.GetLogger<GoldCatalogEntryManager>();
		Item = entry;
	}

	private GoldStoreItem item;
	public GoldStoreItem Item
	{ 
		get { return item; }
		set
		{
			SetProperty (ref item, value, "Item:");
			purchaseCommand.SafeUpdate();
			// The open time restarts on every assignment, including the one in the constructor.
			timeOpened = DateTime.UtcNow;
		}
	}

	public bool CanPurchase()
	{
		return false;
	}

	private ICommand purchaseCommand;
	public ICommand PurchaseCommand
	{
		get
		{
			if( purchaseCommand == null)
			{
				purchaseCommand = new PromiseCommand((arg) => { return Purchase(); },
				                                     (arg) => { return CanPurchase(); }   );
			}
			return purchaseCommand;
		}
	}

	private IPromise Purchase()
	{
		AnalyticEventUtils.GoldPurchase (Item, timeOpened);
		Log.Error("Purchase: Gold not supported");
		return Promise.Success;

	}
}
