/*
 * Uses a protection item through the item service, then refreshes the client inventory cache from
 * the server's response on the Unity scheduler. A failed call is logged with the item's name and
 * still reaches the caller.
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
    /// <summary>
    /// Protection item; quantity is ignored and one item is used per call.
    /// </summary>
    public class PeaceShield : GameShared.PeaceShield, UsableItem
    {
        public IPromise UseItemDeferred(UseItemArgs args)
        {
            var service = ServiceProvider.Current.GetRequiredService<ItemService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            return service.PeaceShieldItemDeferred(args.Item)
                .Then(scheduler, inventoryResponse =>
                {
                    // The cache is looked up inside the callback, which runs on the Unity
                    // scheduler only after the server replies.
                    var invCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    invCache.UpdateInventory(inventoryResponse);
                })
                .Catch(exc =>
                {
                    LogManager.GetLogger<PeaceShield>().Error("Unable to use item [{0}]! \n{1}", args.Item.Name, exc);
                    // Rethrown after logging so callers still see the failure.
                    throw exc;
                });
        }
    }
}
