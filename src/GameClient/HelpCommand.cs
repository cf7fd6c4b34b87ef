/*
 * Prints admin-box help: verbose help for one named command, or the box's own DoHelp listing when
 * no argument is given.
 */
namespace GameClient
{
    class HelpCommand : TopLevelAdminCommand
    {
        public HelpCommand()
        {
        }

        public override string CommandName
        {
            get { return "help"; }
        }

        public override string GetHelpMessage(bool verbose = false)
        {
            return "help <commandName>: displays helpful text about the given command.\n><color=lime><b>help</b></color>: displays helpful text about all commands.";
        }

        public override bool ExecuteCommand(string i_command, AdminInputBox i_ui)
        {
            string[] args = AdminCommandUtils.GetArguments(i_command);
            if (args.Length > 0)
            {
                TopLevelAdminCommand command;
                
                // Only args[0] is looked up, through the admin box's TryGetCommand, so only
                // top-level commands it knows are found; an unknown name gets a red error line
                // that points back to plain help.
                if (i_ui.TryGetCommand(args[0], out command))
                {
                    i_ui.AddOutputText("<color=lime><b>" + command.CommandName + ":</b> </color>" + command.GetHelpMessage(true));
                }
                else
                {
                    i_ui.AddOutputText(string.Format("No such command <color=red><b>{0}</b></color>. Type <color=lime><b>help</b></color> for a list of all commands.", args[0]));
                }
            }
            else
            {
                i_ui.DoHelp();
            }
            // Returns true in every branch, including an unknown command name.
            return true;
        }
    }
}
