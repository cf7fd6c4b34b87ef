/*
 * Admin command "avatar" converts an avatar name to a DataID and asks the player-info service to
 * set it, with a useGold flag and no token option. The success path, run on the Unity scheduler,
 * prints the chosen name and replaces the cached inventory with the server's copy. The failure
 * path prints a fixed message.
 */
using GamePlayerInfoServiceClient;
using GameShared;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class SetAvatarCommand : IAdminBoxCommand
    {
        public SetAvatarCommand()
        {
            
        }

        public string CommandName
        {
            get{
                return "avatar";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "player avatar <avatar> <useGold>: Set's the player's avatar. If useGold is true it will consume the gold cost, otherwise it will cost 1 item_AvatarChange_1.";
        }

        /// <summary>
        /// Unlike rename and retag, this command takes no useToken flag; only gold or the item
        /// named in the help text can pay.
        /// </summary>
        public bool Execute(string avatar, bool useGold, AdminInputBox adminBox)
        {
            // The avatar name becomes a DataID through GetOrCreate, so an unknown name is only
            // rejected by the server.
            DataID avatarID = DataID.GetOrCreate(avatar);
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            GamePlayerInfoService gamePlayerInfoService = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            // The request is started here and handled later in the callbacks; nothing blocks
            // waiting for it.
            gamePlayerInfoService.SetAvatarDeferred(avatarID, useGold)
                .Then(scheduler, 
                    (inventoryResponse) =>
                    {
                        adminBox.AddOutputText(string.Format("Player avatar set to {0}", avatar));
                        // The cache is resolved inside the success callback, so it is touched only
                        // when the server accepts the change.
                        InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                        // Replace swaps in the inventory returned by the server so the spent gold
                        // or item is reflected locally.
                        inventoryCache.UpdateInventory(inventoryResponse, GameShared.InventoryUpdateType.Replace);
                    })
                .Catch(
                    (exc) =>
                    {
                        // Any exception, such as a rejected avatar name, ends here with only this
                        // fixed text.
                        adminBox.AddOutputText(string.Format("Failed to set the player's avatar!"));
                    });

            // True only reports that the request was started, not that the avatar changed.
            return true;
        }
    }
}
