/*
 * Panel that lets the player spend a stamina item, or buy one and use it. Start looks up the item
 * and its store entry, subscribes to inventory updates and reads the owned quantity. The use
 * command is enabled only while that quantity is positive, and it is refreshed whenever the
 * quantity changes. The buy command closes the panel, purchases one item, then uses one. OnDestroy
 * removes the inventory handler if the cache is still registered.
 */
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity;
using Turbine.Threading.Deferrable;
using GameShared.Error;

namespace GameClient
{
	public class StaminaDialogPanelView : PanelView
	{
		Item stamina50Item;
		StoreItemEntry stamina50StoreItem;
		int stamina50Quantity;
		ICommand useStamina50ItemCommand;
		ICommand buyAndUseItemCommand;

		public StaminaDialogPanelView()
		{
		}

		protected ILogger Log {get; private set;}

		public Item Stamina50Item
		{
			get
			{
				return stamina50Item;
			}
			set
			{
				this.SetProperty (ref stamina50Item, value);
			}
		}

		public StoreItemEntry Stamina50StoreItem
		{
			get
			{
				return stamina50StoreItem;
			}
			set
			{
				this.SetProperty (ref stamina50StoreItem, value);
			}
		}

		public int Stamina50Quantity
		{
			get
			{
				return stamina50Quantity;
			}
			set
			{
				if (this.SetProperty(ref stamina50Quantity, value))
				{
					// The use command's availability is re-evaluated only when the quantity
					// actually changes.
					useStamina50ItemCommand.SafeUpdate();
				}
			}
		}

		public ICommand UseStamina50ItemCommand
		{
			get
			{
				if (null == useStamina50ItemCommand)
				{
					useStamina50ItemCommand = new PromiseCommand(arg =>
					{
						return UseStamina50Item();
					},
						arg =>
					{
						return CanUseStamina50Item();
					}
					);
				}

				return useStamina50ItemCommand;
			}
		}

		public void Awake()
		{
			var logManager = ServiceProvider.Current.GetRequiredService<ILogManager>();
			Log = logManager.GetLogger<StaminaDialogPanelView>();
		}

		public void Start()
		{
			Stamina50Item = StaticDataProvider.Get<ItemTable>().Get((long)ReservedDataID.Stamina50Item);
			Stamina50StoreItem = StaticDataProvider.Get<StoreItemTable>().GetEntryForItemDID(Stamina50Item.DID);

			var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			// Removing before adding keeps at most one handler if Start runs again.
			inventoryCache.InventoryUpdated -= HandleInventoryUpdate;
			inventoryCache.InventoryUpdated += HandleInventoryUpdate;
			UpdateStamina50Quantity();

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			var inventoryCache = ServiceProvider.Current.GetService<InventoryCache>();
			if (inventoryCache != null)
			{
				inventoryCache.InventoryUpdated -= HandleInventoryUpdate;
			}
		}

		bool CanUseStamina50Item()
		{
			// Reads the field, so it reflects the last quantity stored there, including the zero
			// written when no item entry exists.
			return (stamina50Quantity > 0);
		}

		IPromise UseStamina50Item()
		{
			ItemModelEntry entry;
			// Checks the model's current count again, so nothing is used when the entry is missing
			// or empty. In that case null is returned instead of a promise.
			if (ItemModel.Current.TryGetItemEntry(ReservedDataID.Stamina50Item, out entry) && entry.quantity > 0)
			{
				return entry.UseItem(1).Then(() => {
					useStamina50ItemCommand.SafeUpdate();
					UpdateStamina50Quantity();
				});
			}

			return null;
		}

		public ICommand BuyAndUseItemCommand
		{
			get
			{
				if (null == buyAndUseItemCommand)
				{
					buyAndUseItemCommand = new PromiseCommand(arg =>
					{
						return BuyAndUseStamina();
					}
					);
				}

				return buyAndUseItemCommand;
			}
		}

		IPromise BuyAndUseStamina()
		{
			// The panel closes before the purchase starts, so the follow-up use runs after the
			// panel is gone.
			PanelViewService.Current.PanelViewQueue.ClosePanel();
			return PurchaseUtils.PurchaseItemDeferred(stamina50StoreItem, 1, false).Then(() => {
				UseStamina50Item();
			});
		}

		void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
		{
			UpdateStamina50Quantity();
		}

		void UpdateStamina50Quantity()
		{
			ItemModelEntry item;
			if (!ItemModel.Current.TryGetItemEntry(ReservedDataID.Stamina50Item, out item))
			{
				stamina50Quantity = 0;
				return;
			}

			Stamina50Quantity = (int)item.Quantity;
		}
	}
}
