/*
 * Parses a disconnect line typed into the admin box into a reason and an error flag, logs both and
 * asks the current game instance, cast to RoninGame, to disconnect.
 */
using Turbine.Game;

namespace GameClient
{
    public class DisconnectAdminCommand : TopLevelAdminCommand
    {
        public DisconnectAdminCommand()
        {
        }

        public override string GetHelpMessage(bool verbose = false)
        {
            return "disconnect <reason> [isError]: Admin command to disconnect the player with the given reason and optionally if it was an error.";
        }

        public override string CommandName
        {
            get { return "disconnect"; }
        }

        public override bool ExecuteCommand(string i_command, AdminInputBox ui)
        {
            // Splitting on spaces with empty entries removed makes args[0] the command word,
            // args[1] the reason and args[2] the optional flag, so the reason is a single token;
            // "disconnect timeout false" gives reason "timeout" and isError false.
            string[] args = i_command.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (args.Length < 2)
            {
                ui.AddOutputText("Must specify a reason for disconnect.", false);
                return false;
            }
            string reason = args[1];

            // Default to as being an error
            bool isError = true;
            if (args.Length > 2)
            {
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace, and throws on anything else.
                isError = bool.Parse(args[2]);
            }
            UnityEngine.Debug.Log(string.Format("Received disconnect admin command, reason:{0}, isError:{1}", reason, isError));
            RoninGame ronin = GameBase.Instance as RoninGame;
            ronin.Disconnect(reason, isError, null);

            return true;
        }
    }
}
