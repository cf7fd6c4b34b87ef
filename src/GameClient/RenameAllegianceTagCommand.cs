/*
 * Admin command "retag" sends a new allegiance tag and the useToken and useGold flags to the
 * player-info service. On success, on the Unity scheduler, it reports the tag and writes the
 * inventory returned by the server into the InventoryCache. On failure it prints a fixed line and
 * drops the exception. Execute returns true before either outcome.
 */
using GamePlayerInfoServiceClient;
using GameShared;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class RenameAllegianceTagCommand : IAdminBoxCommand
    {
        public RenameAllegianceTagCommand()
        {
            
        }

        public string CommandName
        {
            get{
                return "retag";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "player retag <tag> <useToken> <useGold>: Renames the current player's allegiance tag. If useToken is true will eat a token. If useGold is true it will consume the gold cost, otherwise it will cost 1 item_AllegianceTagChange_1.";
        }

        /// <summary>
        /// The arguments arrive already parsed, and tag is forwarded as given, with no length or
        /// character check here.
        /// </summary>
        public bool Execute(string tag, bool useToken, bool useGold, AdminInputBox adminBox)
        {
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            GamePlayerInfoService gamePlayerInfoService = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            // useToken and useGold are passed straight to the service, which decides what to
            // charge.
            gamePlayerInfoService.SetAllegianceTagDeferred(tag, useToken, useGold)
                .Then(scheduler, 
                    (inventoryResponse) =>
                    {
                        adminBox.AddOutputText(string.Format("Player allegiance tag to {0}", tag));
                        // The cache is looked up inside the callback, when the reply arrives, not
                        // when the command is typed.
                        InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        // The response carries the updated inventory, and Replace overwrites the
                        // cached copy so spent tokens, gold or items show up.
                        inventoryCache.UpdateInventory(inventoryResponse, GameShared.InventoryUpdateType.Replace);
                    })
                .Catch(
                    (exc) =>
                    {
                        // Exception details are not shown, and this handler has no scheduler
                        // argument, unlike the Then above.
                        adminBox.AddOutputText(string.Format("Failed to rename player's allegiance tag!"));
                    });

            // True is returned while the request may still be pending, so it does not mean the
            // rename succeeded.
            return true;
        }
    }
}
