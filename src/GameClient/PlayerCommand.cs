/*
 * Gathers the player subcommands for info, renaming the player, renaming the allegiance tag and
 * setting the avatar under the single admin command "player".
 */
using System.Collections.Generic;

namespace GameClient
{
    public class PlayerCommand : TopLevelAdminCommand
    {
        public PlayerCommand()
        {
            AddSubCommands(new List<IAdminBoxCommand>()
                {
                    new PlayerInfoCommand(),
                    new RenamePlayerCommand(),
                    new RenameAllegianceTagCommand(),
                    new SetAvatarCommand()
                });
        }

        public override string CommandName
        {
            get{
                return "player";
            }
        }
    }
}
