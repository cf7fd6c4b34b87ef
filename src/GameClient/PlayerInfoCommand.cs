/*
 * Admin command "info" asks the player-info service for the current player's record and prints it
 * in the admin box. Execute only starts the request; the reply or a failure message appears later.
 */
using GamePlayerInfoServiceClient;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class PlayerInfoCommand : IAdminBoxCommand
    {
        public PlayerInfoCommand()
        {
            
        }

        public string CommandName
        {
            get{
                return "info";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "player info: Dumps info about the current player.";
        }

        public bool Execute(AdminInputBox adminBox)
        {
            IUnityTaskScheduler scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            GamePlayerInfoService gamePlayerInfoService = ServiceProvider.Current.GetRequiredService<GamePlayerInfoService>();
            // The result is printed asynchronously; true here means only that the request was
            // sent.
            gamePlayerInfoService.GetMyPlayerInfoDeferred()
                .Then(scheduler, (playerResponse) => 
                    {
                        // Concatenating with a string uses playerResponse's ToString text, so that
                        // text decides what the box shows.
                        adminBox.AddOutputText("Player Info:\n" + playerResponse);
                    })
                .Catch((exc) =>
                    {
                        // The exception is dropped, so a failure shows only this fixed line;
                        // unlike Then, this handler is given no scheduler.
                        adminBox.AddOutputText(string.Format("Failed to get player info!"));
                    });

            return true;
        }
    }
}
