/*
 * Resets the rate-app prompt timing for testing by deleting the two PlayerPrefs entries whose keys
 * are RateAppModel's NEXT_TRIGGER_DATE and RATE_APP_DATE constants.
 */
using Turbine;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// This command resets the stored rate app cooldowns for testing.
    /// </summary>
    public class RateAppResetAdminCommand : TopLevelAdminCommand
    {
        #region TopLevelAdminCommand Members
        public RateAppResetAdminCommand()
        {
        }

        public override string CommandName
        {
            get
            {
                return "rateappreset";
            }
        }

        public override string GetHelpMessage(bool verbose = false)
        {
            return @"RateAppReset: Admin command to reset the player prefs so that rate app cooldowns will be reset. Must still complete a quest to trigger the UI to show.";
        }

        public override bool ExecuteCommand(string i_command, AdminInputBox ui)
        {
            // PlayerPrefs.DeleteKey does nothing for an absent key, so running the command again
            // changes nothing, and it always returns true.
            PlayerPrefs.DeleteKey(RateAppModel.NEXT_TRIGGER_DATE);
            PlayerPrefs.DeleteKey(RateAppModel.RATE_APP_DATE);

            return true;
        }
        #endregion
    }
}
