using System;

namespace GameShared
{
    /// <summary>
    /// This defines an interface for tables that fall under the ItemTable's "Action" column.
    /// The ItemTable validates various Item properties when the asset is loaded into the game.
    /// This Item Type interface allows the ItemTable to verify that specific Item actions (ie: raid_item etc...) have
    /// corresponding Items with the correct action.  For example, every valid entry of the ArmyRaidItemDef table
    /// must correspond to an item with an Action == "raid_item".
    /// </summary>
    public interface ItemType
    {
        /// <summary>
        /// Each pair reports to the collector rather than throwing, so all problems get collected.
        /// </summary>
        void VerifyItemMatchesAction( Item item, ErrorCollector ec );
        void VerifyItemDoesNotMatchAction( Item item, ErrorCollector ec );
    }
}
