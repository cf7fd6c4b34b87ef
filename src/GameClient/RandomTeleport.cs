/*
 * Uses a random teleport item. It first refuses, showing a notification and returning an already
 * failed promise, when the player owns a seat of power or has any active march. Otherwise it asks
 * the item service to teleport within the current map. On the Unity scheduler it then records
 * analytics, refreshes home info and applies the returned inventory, and finally waits for the
 * transition into the combat map scene.
 */
using GameShared;
using GameShared.ClientLogic;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared.Error;
using ItemServiceClient;
using GameClient.SeatsOfPower;

namespace GameClient
{
    public class RandomTeleport : GameShared.RandomTeleport, UsableItem
    {
        public IPromise UseItemDeferred(UseItemArgs args)
        {
						// These early failures are returned before the service call, so they skip
						// the logging Catch at the end of the chain.
						if (ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>().GetSeatOfPowerBySeatOwnerId(PlayerModel.Current.MyPlayer.PlayerId) != null)
						{
							var teleportException = new GameException<TeleportError>(TeleportError.InSeatOfPower);
							teleportException.AsGenericNotificationError().Handle();
							var deferred = new Deferred();
							deferred.Fail(teleportException);
							return deferred.Promise;
						}
						if (MyMarchesCache.Current.MyActiveMarches.Count > 0)
						{
							var teleportException = new GameException<TeleportError>(TeleportError.ActiveMatch);
							teleportException.AsGenericNotificationError().Handle();
							var deferred = new Deferred();
							deferred.Fail(teleportException);
							return deferred.Promise;
						}
            var itemService = Turbine.ServiceProvider.Current.GetRequiredService<ItemService>();
            var unityTaskProvider = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            return  itemService.RandomTeleportDeferred(PlayerModel.Current.MapId)
                    .Then(unityTaskProvider, (teleportResponse) =>
                    {
                        AnalyticEventUtils.MapTeleport(teleportResponse);
                        // The home info refresh is started but not waited on; only the scene
                        // transition below keeps the promise pending.
                        PlayerModel.Current.UpdateHomeInfoDeferred();
                        var inventory = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        inventory.UpdateInventory(teleportResponse.InventoryResult, InventoryUpdateType.None);
                    })
										.ThenWaitFor(() => SceneTransitionVisualManager.Instance.TransitionToCombatMapSceneDeferred())
                    .Catch((exc) =>
                    {
                        LogManager.GetLogger<RandomTeleport>().Error("Unable to use [{0}] of item [{1}]! \n{2}", args.Quantity, args.Item.Name, exc);
                        throw exc;
                    });
        }
    }
}
