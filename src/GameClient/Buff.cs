/*
 * Uses a buff item through the item service and applies the returned inventory to the local
 * InventoryCache. The cache update is scheduled on the Unity task scheduler. A failed request is
 * logged with the quantity and item name, and the exception is then thrown again from the Catch
 * handler.
 */
using GameShared;
using Turbine.Threading.Deferrable;

using ItemServiceClient;
using Turbine;
using Turbine.Collections;
using Turbine.Logging;
using UnityEngine;
using Turbine.Threading.Tasks;

namespace GameClient
{
    class Buff : GameShared.Buff, UsableItem
    {
        public IPromise UseItemDeferred(UseItemArgs args)
        {
            var service = ServiceProvider.Current.GetRequiredService<ItemService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            // args.Quantity is passed unchanged; the response is expected to be an inventory
            // update that the success handler applies.
            return service.BuffItemDeferred(args.Item, args.Quantity)
                .Then(scheduler, invResponse =>
                {
                    var invCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    invCache.UpdateInventory(invResponse);
                })
                .Catch(exc =>
                {
                    LogManager.GetLogger<Buff>().Error("Unable to use [{0}] of item [{1}]! \n{2}", args.Quantity, args.Item.Name, exc);
                    // The exception is thrown again after logging, so this handler records the
                    // failure without absorbing it.
                    throw exc;
                });
        }
    }
}
