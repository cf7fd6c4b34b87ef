/*
 * Carries the item, its ID and the quantity to UseItemDeferred. The extension builds these
 * arguments from three values, so callers need not construct UseItemArgs themselves.
 */
using GameShared;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public class UseItemArgs
    {
        public DataID Item { get; set; }
        public long ItemID { get; set; }
        public long Quantity { get; set; }
    }
   
    public static class UsableItemExtensions 
    {
        public static IPromise UseItemDeferred(this UsableItem @this, DataID item, long itemID, long quantity)
        {
            return @this.UseItemDeferred(new UseItemArgs{ Item = item, ItemID = itemID, Quantity = quantity});
        }
    }
}
