/*
 * Opens a reward item through the item service. On the Unity scheduler it sends analytics, applies
 * the returned inventory with the RewardBox update type and queues a reward dialog showing the
 * fulfil result. Analytics errors are only logged; any other failure in the chain is logged with
 * the item and quantity and then rethrown.
 */
using FulfillServiceClient;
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
    public class RewardBox : GameShared.RewardBox, UsableItem
    {
        public IPromise UseItemDeferred(UseItemArgs args)
        {
            var log = LogManager.GetLogger<RewardBox>();
            var itemService = Turbine.ServiceProvider.Current.GetRequiredService<ItemService>();
            var unityTaskProvider = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            return itemService.RewardItemDeferred(args.ItemID, args.Quantity)
                .Then(unityTaskProvider, (ItemRewardResponse rewardResponse) =>
                {
                    try
                    {
                        // Math.Abs reports the magnitude, so a quantity of -1 is logged as 1.
                        AnalyticEventUtils.ItemUsedReward(args.ItemID, args.Item, Math.Abs(args.Quantity), rewardResponse);
                    }
                    catch (Exception exc)
                    {
                        log.Error(exc.Message);
                    }
                    var inventory = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                    inventory.UpdateInventory(rewardResponse.InventoryResult, InventoryUpdateType.RewardBox);
                    ShowRewardDialog(rewardResponse.FulfillResult);
                })
                .Catch((exc) =>
                {
                    log.Error("Unable to use [{0}] of item [{1}]! \n{2}", args.Quantity, args.Item.Name, exc);
                    throw exc;
                });
        }

        /// <summary>
        /// The panel is queued rather than shown directly, so it waits its turn in the panel queue.
        /// The fulfil response becomes the init argument of the panel's model.
        /// </summary>
        void ShowRewardDialog(FulfillResponse fulfillResult)
        {
            var panelOptions = new PanelOptions
            {
                panelType = PanelType.RewardDialog,
                ModelInitArg = fulfillResult
            };

            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(panelOptions);
        }
    }
}
