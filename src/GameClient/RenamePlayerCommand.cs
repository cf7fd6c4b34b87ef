/*
 * Admin command "rename" asks the player-info service to change the current player's name, passing
 * the useToken and useGold flags. A successful reply is handled on the Unity scheduler: it prints
 * the new name and replaces the cached inventory with the one the server returned. A failure
 * prints a fixed line without exception details.
 */
using GamePlayerInfoServiceClient;
using GameShared;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class RenamePlayerCommand : IAdminBoxCommand
    {
        public RenamePlayerCommand()
        {
            
        }

        public string CommandName
        {
            get{
                return "rename";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "player rename <name> <useToken> <useGold>: Renames the current player's name. If useToken is true will eat a token. If useGold is true it will consume the gold cost, otherwise it will cost 1 item_NameChange_1.";
        }

        /// <summary>
        /// The name is sent as typed; nothing here checks it before the server sees it.
        /// </summary>
        public bool Execute(string name, bool useToken, bool useGold, AdminInputBox adminBox)
        {
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            GamePlayerInfoService gamePlayerInfoService = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            // useToken and useGold go straight to the service, which decides what to charge.
            gamePlayerInfoService.SetNameDeferred(name, useToken, useGold)
                .Then(scheduler, 
                    (inventoryResponse) =>
                    {
                        adminBox.AddOutputText(string.Format("Player renamed to {0}", name));
                        // InventoryCache is fetched only after the rename succeeds, so a failed
                        // request leaves the cache untouched.
                        InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        // The rename response carries the updated inventory, and Replace
                        // overwrites the cached copy so the cost is reflected.
                        inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Replace);
                    })
                .Catch(
                    (exc) =>
                    {
                        // The exception object is ignored, so the reason for a failure is not
                        // shown.
                        adminBox.AddOutputText(string.Format("Failed to rename player!"));
                    });

            // Execute returns before the server replies.
            return true;
        }
    }
}
