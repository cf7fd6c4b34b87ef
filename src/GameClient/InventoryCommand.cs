/*
 * Groups inventory debugging under "inventory". One subcommand prints the InventoryCache from the
 * service provider, and the other marks a named bag's cache as expired. Both look the cache up
 * again on each run and report through the admin box.
 */
using System.Collections.Generic;
using GameShared;
using Turbine;

namespace GameClient
{
    class ExpireTTLCommand : IAdminBoxCommand
    {
        public ExpireTTLCommand()
        {
        }

        public string CommandName
        {
            get { return "expire"; }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "inventory expire <bag>: attempt to expire a maintained bag so it'll refresh at the next opportunity.";
        }

        public bool Execute(string bagName, AdminInputBox adminBox)
        {
            InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            // The typed name is turned into a DataID with GetOrCreate and passed on; the message
            // below prints that ID rather than the raw name.
            DataID bagID = DataID.GetOrCreate(bagName);

            // The message is written before ExpireBagCache runs, so it appears even if that call
            // fails.
            adminBox.AddOutputText(string.Format("Attempting to expire bag {0}...", bagID));

            inventoryCache.ExpireBagCache(bagID);

            return true;
        }
    }
    public class InventoryCommand : TopLevelAdminCommand
    {
        public InventoryCommand()
        {
            AddSubCommands(new List<IAdminBoxCommand>()
                {
                    new LogInventoryCommand(),
                    new ExpireTTLCommand()
                });
        }

        public override string CommandName
        {
            get{
                return "inventory";
            }
        }
    }

    class LogInventoryCommand : IAdminBoxCommand
    {
        public LogInventoryCommand()
        {
        }

        public string CommandName
        {
            get { return "log"; }
        }

        public string GetHelpMessage(bool verbose = false)
        {
            return "inventory log: log the contents of the inventory cache to the Unity console and the admin box log.";
        }

        public bool Execute(AdminInputBox adminBox)
        {
            InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
            // The output is the cache's ToString, so what appears depends entirely on how
            // InventoryCache formats itself.
            adminBox.AddOutputText(inventoryCache.ToString());

            return true;
        }
    }
}
