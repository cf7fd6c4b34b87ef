using UnityEngine;
using UnityEngine.UI;


namespace GameClient
{
    /// <summary>
    /// For Admin GMs - clears the log box of the console window
    /// </summary>
    public class ClearLogCommand : TopLevelAdminCommand
    {
        public override string CommandName
        {
            // Lowercase, which matters because submitted names are lowercased before lookup.
            get { return "clear"; }
        }

        public override string GetHelpMessage(bool verbose = false)
        {
            return "Clears all text from the in-game log on the admin box.";
        }

        public override bool ExecuteCommand(string command, AdminInputBox ui)
        {
            // Clears both the visible log and the stored lines; always reports success.
            ui.ClearLogText();

            return true;
        }
    }
}
