/*
 * Backs the confirmation panel for teleporting to a chosen map coordinate with the advanced
 * teleport item. Initialize stores the target coordinate and looks up the item's store catalog
 * entry. OnEnable then fills the bound sprite, the remaining-count text and the gold cost,
 * depending on whether the player holds any of the item. Both commands lead to Teleport, either
 * directly or after a one-unit purchase succeeds. Teleport checks seat of power ownership, active
 * marches and item possession before calling the item service, and every failure goes through
 * HandleTeleportException, which turns it into a notification.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Error;
    using GameClient.SeatsOfPower;
    using GameShared.Map;
    using ItemServiceClient;
    using ServiceClients;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Turbine;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using Turbine.Unity;

    public class AdvancedTeleportConfirmationData : NotificationMonoBehaviour, IInitializable
    {
        MapCoord location;
        /// <summary>
        /// Target coordinate set by Initialize; Teleport narrows its x and y to 16-bit values for
        /// the request.
        /// </summary>
        public MapCoord Location
        {
            get
            {
                return this.location;
            }

            set
            {
                this.SetProperty(ref this.location, value);
            }
        }

        string advancedTeleportItemSprite;
        public string AdvancedTeleportItemSprite
        {
            get
            {
                return this.advancedTeleportItemSprite;
            }

            set
            {
                this.SetProperty(ref this.advancedTeleportItemSprite, value);
            }
        }

        string itemRemainingString;
        public string ItemRemainingString
        {
            get
            {
                return this.itemRemainingString;
            }

            set
            {
                this.SetProperty(ref this.itemRemainingString, value);
            }
        }

        /// <summary>
        /// Stays zero unless the player has none of the item and a catalog entry exists; OnEnable
        /// resets it each time the panel is enabled.
        /// </summary>
        int goldCost;
        public int GoldCost
        {
            get
            {
                return this.goldCost;
            }
            set
            {
                this.SetProperty(ref this.goldCost, value);
            }
        }

        /// <summary>
        /// Catalog entry fetched in Initialize and passed to the purchase; when it is null,
        /// OnEnable shows a remaining count of 0 instead of a buy price.
        /// </summary>
        StoreItemEntry advancedTeleportStoreItem;

        /// <summary>
        /// Looked up on each access; the success and failure handlers of the teleport request run
        /// on it, and subclasses can override it.
        /// </summary>
        protected virtual ITaskScheduler Scheduler
        {
            get
            {
                return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            }
        }

        /// <summary>
        /// Expects arg to be a MapCoord, so the cast fails for any other type; panelType is not
        /// used here.
        /// </summary>
        public void Initialize(object arg, object panelType)
        {
            this.Location = (MapCoord)arg;
            this.advancedTeleportStoreItem = StaticDataProvider.Get<StoreItemTable>().Get((long)ReservedDataID.AdvancedTeleportCatalogEntry);
        }
        
        public void OnEnable()
        {
            // Reset first so that a price set by an earlier enable does not remain once the player
            // owns the item.
            this.GoldCost = 0;
            ItemModelEntry itemEntry;

            // populate itemRemainingString and AdvancedTeleportItemSprite based on whether a user has any of the items
            ServiceProvider.Current.GetRequiredService<ItemModel>().TryGetItemEntry(ReservedDataID.AdvancedTeleportItem, out itemEntry);
            // A missing entry and a zero quantity are treated alike: the static item data supplies
            // the sprite, and the text offers a purchase only when a catalog entry exists.
            if (itemEntry == null || itemEntry.Quantity == 0)
            {
                var item = StaticDataProvider.Get<ItemTable>().Get((long)ReservedDataID.AdvancedTeleportItem);
                this.AdvancedTeleportItemSprite = item.Sprite;
                if (this.advancedTeleportStoreItem != null)
                {
                    // The catalog cost is cast to int and used both as the bound cost and as the
                    // price in the buy-and-use text.
                    this.GoldCost = (int)this.advancedTeleportStoreItem.GoldCost;
                    this.ItemRemainingString = string.Format(LocalizationService.Current.Get("ITEM_ADVANCED_TELEPORT_BUYANDUSE"), this.GoldCost);
                }
                else
                {
                    this.ItemRemainingString = string.Format(LocalizationService.Current.Get("ITEM_REMAINING"), LocalizationService.Current.Get(item.Name), 0);
                }

            }
            else
            {
                // Owned case: sprite and name come from the entry's static data and the quantity
                // is shown as an int, so holding 3 formats the ITEM_REMAINING text with 3.
                this.AdvancedTeleportItemSprite = itemEntry.ItemStaticData.Sprite;
                this.ItemRemainingString = string.Format(LocalizationService.Current.Get("ITEM_REMAINING"), LocalizationService.Current.Get(itemEntry.ItemStaticData.Name), (int)itemEntry.Quantity);
            }
        }

        #region COMMANDS
        ////////////////////////////////////////////////

        private ICommand confirmTeleportCommand;
        public ICommand ConfirmTeleportCommand
        {
            get
            {
                // Created on first access and cached; executing it teleports with an item the
                // player already holds.
                return this.confirmTeleportCommand = this.confirmTeleportCommand ?? new RelayCommand(arg => Teleport());
            }
        }

        private ICommand buyAndUseTeleportCommand;
        public ICommand BuyAndUseTeleportCommand
        {
            get
            {
                // Teleport runs only after the purchase of one unit resolves, so a failed purchase
                // never sends a teleport request.
                return this.buyAndUseTeleportCommand = this.buyAndUseTeleportCommand ?? new PromiseCommand(arg => this.BuyAndUseTeleportDeferred());
            }
        }

        /// <summary>
        /// Buys and uses a warp
        /// </summary>
        IPromise BuyAndUseTeleportDeferred()
        {
            // Checked before buying so that gold is not spent on a teleport that Teleport would
            // refuse with the same InvalidLocation error.
            var model = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();

            // if we own a sop, we can't buy until we relinquish it
            if (model.GetSeatOfPowerBySeatOwnerId(PlayerModel.Current.MyPlayer.PlayerId) != null)
            {
                HandleTeleportException(new GameException<TeleportError>(TeleportError.InvalidLocation, null));
                // The error has already been shown at this point, and no purchase promise is
                // returned.
                return null;
            }

            // buy the warp, then cast the spell if successful
            return PurchaseUtils.PurchaseItemDeferred(this.advancedTeleportStoreItem, 1, false)
                    .Then(() => this.Teleport());
        }

        #endregion

        /// <summary>
        /// Send warp request and handle success/errors
        /// </summary>
        void Teleport()
        {
            // Checks run in the order seat ownership, active marches, item possession; the first
            // one that fails is reported and no request is sent.
            var model = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();

            // If we own a sop, we can't teleport, double check that we don't own a node here
            if (model.GetSeatOfPowerBySeatOwnerId(PlayerModel.Current.MyPlayer.PlayerId) != null)
            {
                HandleTeleportException(new GameException<TeleportError>(TeleportError.InvalidLocation, null));
                return;
            }

            // If the player has a march, we can't teleport
            if (MyMarchesCache.Current.MyActiveMarches.Count > 0)
            {
                HandleTeleportException(new GameException<TeleportError>(TeleportError.ActiveMatch, null));
                return;
            }

            // If the player does not have this item, teleport request will fail
            var itemModel = ServiceProvider.Current.GetRequiredService<ItemModel>();
            if (!itemModel.HasAnyOfItem(ReservedDataID.AdvancedTeleportItem))
            {
                HandleTeleportException(new GameException<TeleportError>(TeleportError.NoItem, null));
                return;
            }

            // Convert.ToInt16 throws an OverflowException if a coordinate does not fit in 16 bits.
            var coords = new TeleportPoint{ X = Convert.ToInt16(this.Location.x), Y = Convert.ToInt16(this.Location.y) };
            var itemService = ServiceProvider.Current.GetRequiredService<ItemService>();
            // The request is not awaited here; its success and failure handlers are scheduled on
            // Scheduler.
            itemService.AdvancedTeleportDeferred(PlayerModel.Current.MapId, coords)
                .Then(this.Scheduler, response => 
                {
                    AnalyticEventUtils.MapTeleport(response, true);
                    PlayerModel.Current.UpdateHomeInfoDeferred(); // Kick off reqest to update the home coordinate. Timing is non-critical so leave it deferred

                    // Update the inventory
                    var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>(); // Update the inventory
                    // Applies the inventory returned with the response so that the used item is
                    // reflected in the local count.
                    inventoryCache.UpdateInventory(response.InventoryResult, InventoryUpdateType.DirectUpdate);
                })
                .Catch(this.Scheduler, exception =>
                {
                    this.HandleTeleportException(exception);
                })
            ;

            // The panel closes as soon as the request is sent, before any response; errors still
            // reach the player through the Catch handler.
            var panelViewService = ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>();
            panelViewService.PanelViewQueue.ClosePanel();
        }

        /// <summary>
        /// TeleportError and CommonError exceptions are shown as they are, and anything else is
        /// wrapped as CommonError.Server with the original exception attached.
        /// </summary>
        void HandleTeleportException(Exception ex)
        {
            var typedError = ex as GameException<TeleportError>;
            if (typedError != null)
            {
                HandleError(typedError);
            }
            else
            {
                var commonError = ex as GameException<CommonError>;
                if (commonError != null)
                {
                    HandleError(commonError);
                }
                else
                {
                    HandleError(new GameException<CommonError>(CommonError.Server, ex));
                }
            }
        }

        /// <summary>
        /// Generic so that both error kinds share one path to the generic notification display.
        /// </summary>
        void HandleError<T>(GameException<T> error)
        {
            error.AsGenericNotificationError()
                .Handle();
        }
    }
}
