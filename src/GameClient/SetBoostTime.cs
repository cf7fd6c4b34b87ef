/*
 * Activates a boost item. It looks up the item's static data, checks the BoostModel for an active
 * boost of the same granted type, and asks the boost service to apply the item, passing that
 * boost's ID or 0. On success it updates the inventory on the Unity scheduler and then sends
 * analytics; failures are logged and rethrown.
 */
using System;
using BoostServiceClient;
using GameShared;
using GameShared.ClientLogic;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    internal class SetBoostTime : GameShared.SetBoostTime, UsableItem
    {     
        public IPromise UseItemDeferred(UseItemArgs args)
        {
            IUnityTaskScheduler unityTaskProvider = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            InventoryCache inventory = Turbine.ServiceProvider.Current.GetRequiredService<InventoryCache>();
            
            var itemTable = StaticDataProvider.Get<ItemTable>();
            var itemStaticData = itemTable.Get(args.Item);

            var boostModelEntry = Turbine.ServiceProvider.Current.GetRequiredService<BoostModel>();
            BoostModelEntry existingBoost = null;
            // An existing boost of that type counts only when it is active. An inactive one leaves
            // hasSimilarBoost false, so 0 is sent.
            bool hasSimilarBoost = boostModelEntry.TryGetItemOfType(itemStaticData.BoostGranted, out existingBoost) && existingBoost.IsActive;
            var boostService = Turbine.ServiceProvider.Current.GetRequiredService<BoostService>();
            
            return boostService.BoostDeferred(args.Item, false, hasSimilarBoost ? existingBoost.ID : 0)
                    .Then(unityTaskProvider, (invResponse) =>
                    {
                        inventory.UpdateInventory(invResponse, InventoryUpdateType.None);
                        try
                        {
                            AnalyticEventUtils.UseBoost(args, itemStaticData, 0);
                        }
                        catch (Exception exc)
                        {
                            LogManager.Current.GetLogger<SetBoostTime>().Warn("failed to send Boost analytic event");
                            // An analytics failure is rethrown after the warning, so the chain
                            // fails and the Catch below logs it again, even though the inventory
                            // was already updated.
                            throw exc;
                        }
                    })

                    .Catch((exc) =>
                    {
                        LogManager.GetLogger<SetBoostTime>().Error("Unable to use [{0}] of item [{1}]! \n{2}", args.Quantity, args.Item.Name, exc);
                        throw exc;
                    });
        }
    }    
}
