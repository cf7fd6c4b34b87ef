/*
 * Consumes a box item through the item service. Once the server answers, it records an analytics
 * event and applies the returned inventory to the shared InventoryCache on the Unity task
 * scheduler. Failures are logged with the item and quantity and then rethrown, so the returned
 * promise still fails for the caller.
 */
using GameShared;
using GameShared.ClientLogic;
using System;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared.Error;
using ItemServiceClient;

namespace GameClient
{
    public class ItemBox : GameShared.ItemBox, UsableItem
    {
        public IPromise UseItemDeferred(UseItemArgs args)
        {
            var log = LogManager.GetLogger<ItemBox>();
            var itemService = Turbine.ServiceProvider.Current.GetRequiredService<ItemService>();
            var unityTaskProvider = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            return itemService.UseItemDeferred(args.ItemID, args.Quantity)
                .Then(unityTaskProvider, (inventoryResponse) => {
                    try {
                        // Analytics gets the magnitude of the quantity, so -2 is reported as 2. An
                        // exception here is only logged, so the inventory update below still runs.
                        AnalyticEventUtils.ItemUsedBox(args.ItemID, args.Item, Math.Abs(args.Quantity), inventoryResponse);
                    }
                    catch (Exception exc) {
                        log.Error(exc.Message);
                    }
                    var inventory = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    inventory.UpdateInventory(inventoryResponse, InventoryUpdateType.None);
                })
                .Catch((exc) =>
                {
                    log.Error("Unable to use [{0}] of item [{1}]! \n{2}", args.Quantity, args.Item.Name, exc);
                    throw exc;
                });
        }
    }
}
