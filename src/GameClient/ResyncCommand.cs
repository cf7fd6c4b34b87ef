/*
 * Lets an admin tune ResyncService's pause thresholds at runtime under "resync". The min and max
 * subcommands each parse their argument as a float and write it into a static field of
 * ResyncService. The new value therefore applies to every later use of that field until it is set
 * again.
 */
using GameClient;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameClient
{
    public class ResyncCommand : TopLevelAdminCommand
    {
        public ResyncCommand()
        {
            AddSubCommands(new System.Collections.Generic.List<IAdminBoxCommand>()
                {
                    new ResyncSetMinCommand(),
                    new ResyncSetMaxCommand(),
                    new ResyncTimeTestCommand(),
                });
        }

        public override string CommandName
        {
            get{
                return "resync";
            }
        }
    }

    public class ResyncSetMaxCommand : IAdminBoxCommand
    {
        public ResyncSetMaxCommand()
        {
        }

        public string CommandName
        {
            get{
                return "max";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "Sets the max time allowed for a resync. After this time we will force a bootstrap instead.";
        }

        public bool Execute(string name, AdminInputBox adminBox)
        {
            return Execute(name, string.Empty, adminBox);
        }

        public bool Execute(string name, string option, AdminInputBox adminBox)
        {
            float newTime = 0f;
            // float.TryParse uses the current culture, so "1.5" can fail where the decimal
            // separator is a comma; on failure the field is left as it was and false is returned
            // with no message in the admin box.
            if(float.TryParse(name, out newTime ))
            {
                // For "resync max 120" the value 120 is stored; any parsed float is accepted,
                // including negative values, and it is not compared with the min setting.
                ResyncService.maximumSecondsPausedBeforeForceBootstrap = newTime;
                return true;
            }

            return false;
        } 
    }

    public class ResyncSetMinCommand : IAdminBoxCommand
    {
        public ResyncSetMinCommand()
        {
        }

        public string CommandName
        {
            get{
                return "min";
            }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "Sets the min time required to pause before we request a resync";
        }

        public bool Execute(string name, AdminInputBox adminBox)
        {
            return Execute(name, string.Empty, adminBox);
        }

        public bool Execute(string name, string option, AdminInputBox adminBox)
        {
            float newTime = 0f;
            // Same parsing rule as max; the result goes into minimumSecondsPausedForResync.
            if(float.TryParse(name, out newTime ))
            {
                ResyncService.minimumSecondsPausedForResync = newTime;
                return true;
            }

            return false;
        } 
    }
}
