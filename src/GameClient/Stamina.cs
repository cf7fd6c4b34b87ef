/*
 * Uses a stamina item by asking the item service to consume it, then, on the Unity scheduler,
 * sends an analytics event and applies the returned inventory and stamina results to the client
 * caches. Any failure that reaches the Catch is logged with the quantity and item name and
 * rethrown, so the returned promise fails.
 */
using GameShared;
using GameShared.ClientLogic;
using ItemServiceClient;
using System;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class Stamina : GameShared.Stamina, UsableItem
    {
        public IPromise UseItemDeferred(UseItemArgs args)
        {
            var itemService = Turbine.ServiceProvider.Current.GetRequiredService<ItemService>();
            var unityTaskProvider = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            // The service receives the item itself and the quantity; args.ItemID is not used here.
            return itemService.StaminaItemDeferred(args.Item, args.Quantity)
                    .Then(unityTaskProvider, (ItemStaminaResponse itemStaminaResponse) =>
                    {
                        // Fetched before the analytics call, so the event reads the stamina state
                        // from before this response is applied.
                        var staminaModel = ServiceProvider.Current.GetRequiredService<StaminaModel>();
                        try
                        {
                            // Analytics run before the caches update; a failure is only logged,
                            // so the inventory and stamina model still update.
                            AnalyticEventUtils.UseStamina(args, staminaModel);
                        }
                        catch (Exception)
                        {
                            LogManager.Current.GetLogger<Stamina>().Warn("failed to send stamina analytic event");
                        }
                        var inventory = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        inventory.UpdateInventory(itemStaminaResponse.InventoryResult, InventoryUpdateType.None);
                        // The stamina result is applied after the inventory update.
                        staminaModel.UpdateFromCache(itemStaminaResponse.StaminaResult);
                    })
                    .Catch((exc) =>
                    {
                        LogManager.GetLogger<Stamina>().Error("Unable to use [{0}] of item [{1}]! \n{2}", args.Quantity, args.Item.Name, exc);
                        throw exc;
                    });
        }
    }
}
