using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Calls the IAP service to mark all seen receipts in the current session as complete.
    /// Note that this is purely for debugging purposes because if we "flush" receipts that haven't been
    /// verified we could actually cause the player to lose purchased content.
    /// </summary>
    public class FlushReceiptsCommand : TopLevelAdminCommand
    {
        #region TopLevelAdminCommand Members
        public FlushReceiptsCommand()
        {
        }

        public override string CommandName
        {
            get
            {
                return "flushreceipts";
            }
        }

        public override string GetHelpMessage(bool verbose = false)
        {
            return @"Tells all transactions that we've seen so far this session that they've been fulfilled and can be marked as 'complete'.";
        }

        /// <summary>
        /// Every seen receipt is flushed, not only verified ones, so purchased content that has not
        /// yet been granted may be lost.
        /// </summary>
        public override bool ExecuteCommand(string command, AdminInputBox ui)
        {
            ui.AddOutputText("Marking all seen receipts from this session as complete!");
            // The output line is written before the flush, so it appears even if FlushReceipts
            // throws.
            IapService.Current.FlushReceipts();
            return true;
        }
        #endregion
    }

}
