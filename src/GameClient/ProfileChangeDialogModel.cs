/*
 * Holds the shared model for profile-change dialogs, and decides whether the dialog offers using
 * an owned item or buying with gold. Initialize must run first, because it fetches the player info
 * service that the subclass commands call. UpdateItemModel sets PlayerItem, HasUsableItem,
 * BodyText and TotalCost for whichever mode applies. UpdateInventory is the shared success step
 * that passes a server inventory response to the inventory cache.
 */
using System;
using GameShared;
using GamePlayerInfoServiceClient;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Math = System.Math;

namespace GameClient
{
    public abstract class ProfileChangeDialogModel : ItemUseOrPurchaseDialogModel
    {
        protected GamePlayerInfoService gamePlayerInfoService = null;
        public IUnityTaskScheduler unityTaskScheduler;

        public override void Initialize(object arg, object panelType)
        {
            base.Initialize(arg, panelType);
            gamePlayerInfoService = ServiceProvider.Current.GetService<GamePlayerInfoService>();
        }

        public override void UpdateItemModel()
        {
            this.PlayerItem = null;
            global::ItemModelEntry playerItem = null;
            // The use mode is chosen only when buying isn't forced and the player has at least one
            // of the item. An entry that exists with a quantity of zero falls through to the
            // purchase branch.
            if (!BuyOnly && ItemModel.Current.TryGetItemEntry(ItemStaticData.DID, out playerItem) && playerItem.Quantity > 0)
            {
                this.PlayerItem = playerItem;
                this.HasUsableItem = true;
                this.BodyText = LocalizableUseText;
                TotalCost = CalculateGoldCost();
            }

            // This also covers BuyOnly, so a forced purchase always clears PlayerItem. TotalCost
            // is the same gold figure in both branches.
            if (this.PlayerItem == null || this.BuyOnly)
            {
                this.PlayerItem = null;
                this.HasUsableItem = false;
                this.BodyText = LocalizablePurchaseText;
                TotalCost = CalculateGoldCost();
            }
        }

        private long CalculateGoldCost()
        {
            // The cost is rounded up to whole gold. For example, 2.5 to the power of 2 is 6.25, which
            // becomes 7.
            return (long)Math.Ceiling(Math.Pow((double)ItemStaticData.GoldConversion, (double)ItemStaticData.GoldConversionExponent));
        }

        protected void UpdateInventory(InventoryResponse inventoryResponse)
        {
            // A null response, as may come back when nothing changed, leaves the cache untouched.
            if (inventoryResponse == null)
            {
                return;
            }

            try
            {
                var inventoryCache = ServiceProvider.Current.GetRequiredService<GameShared.InventoryCache>();
                inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.AutoInventory);
            }
            catch (Exception e)
            {
                LogManager.GetLogger<ProfileChangeDialogModel>().Error("Exception while updating inventory\n{0}", e);
            }
        }
    }
}
