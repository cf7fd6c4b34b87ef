/*
 * Groups the profile subcommands set, reset and cleartutorial under "profile".
 * ClearTutorialCommand, defined here, wipes tutorial state on the local client.
 */
using System.Collections.Generic;
using GameClient;
using GameClient.Tutorial;
using Turbine;

namespace GameClient
{
    class ClearTutorialCommand : IAdminBoxCommand
    {
        public ClearTutorialCommand()
        {
        }

        public string CommandName
        {
            get{
                return "cleartutorial";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "profile cleartutorial profilename: resets all tutorial progress.  (warning: at the moment, tutorial progress will be dumped for each profile.)";
        }

        public bool Execute(string name, AdminInputBox adminBox)
        {
            // Progress is cleared in both places it is kept: the static TutorialService_V1 state
            // and the TutorialProgressToDisk service. After that the intro and the player's
            // selected map marker are reset as well.
            TutorialService_V1.ClearProgress();

            TutorialProgressToDisk tutorialProgressToDisk = ServiceProvider.Current.GetRequiredService<TutorialProgressToDisk>();
            tutorialProgressToDisk.ClearProgress();

            IntroController.ResetIntro();
            PlayerModel.Current.ResetSelectedMapMarker();
            
            // Always returns true; none of the reset calls report a result.
            return true;
        }
    }
    public class ProfileCommand : TopLevelAdminCommand
    {
        public ProfileCommand()
        {
            AddSubCommands(new List<IAdminBoxCommand>()
                {
                    new SetProfileCommand(),
                    new ResetProfileCommand(),
                    new ClearTutorialCommand()
                });
        }

        public override string CommandName
        {
            get{
                return "profile";
            }
        }
    }
}
