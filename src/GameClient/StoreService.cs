/*
 * Builds one shared command that buys a single unit of a store entry and returns the purchase
 * promise. GetAndUseItem casts its argument to GameShared.StoreItemEntry and checks affordability
 * for a quantity of one. If that passes, it hands off to PurchaseUtils.PurchaseItemDeferred; if
 * not, it takes the not-enough-gold path and closes a panel.
 */
using InGameStoreServiceClient;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Tasks;

namespace GameClient
{
	[Service]
	public class StoreService : Turbine.ComponentModel.NotificationObject
	{
		private Turbine.ComponentModel.ICommand getandUseItemCommand;

		protected IUnityTaskScheduler UnityTaskScheduler;
		protected InGameStoreService InGameStoreService;
		protected GameShared.InventoryCache InventoryCache;
		protected PanelViewService PanelViewService;

		public StoreService( IUnityTaskScheduler unityTaskScheduler,
			InGameStoreService inGameStoreService,
			GameShared.InventoryCache inventoryCache,
			PanelViewService panelViewService)
		{
			UnityTaskScheduler = unityTaskScheduler;
			InGameStoreService = inGameStoreService;
			InventoryCache = inventoryCache;
			this.PanelViewService = panelViewService;
		}

		protected static ILogger Log { get { return LogManager.GetLogger<StoreService>(); } }

		public Turbine.ComponentModel.ICommand GetAndUseItemCommand
		{
			get
			{
				if (getandUseItemCommand == null)
				{
					// Created on the first get and reused afterwards, so every binding to this
					// property shares one command instance.
					getandUseItemCommand = new PromiseCommand((arg) => { return GetAndUseItem(arg); });
				}
				return getandUseItemCommand;
			}
		}

		public Turbine.Threading.Deferrable.IPromise GetAndUseItem(object arg)
		{
			// Any argument that is not a StoreItemEntry throws InvalidCastException here; a null
			// argument casts to null and is passed on to CanAfford.
			GameShared.StoreItemEntry refEntry = (GameShared.StoreItemEntry)arg;
			if (!PurchaseUtils.CanAfford(refEntry, 1))
			{
				PurchaseUtils.HandleNotEnoughGold();
				this.PanelViewService.PanelViewQueue.ClosePanel();
				// A null promise means nothing was bought, so command callers must allow for a
				// missing promise.
				return null;
			}
			return PurchaseUtils.PurchaseItemDeferred(refEntry, 1, true);
		}
	}
}
