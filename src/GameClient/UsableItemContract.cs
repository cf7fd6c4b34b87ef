using Turbine.Threading.Deferrable;

namespace GameClient
{
    /// <summary>
    /// An item type the player can use from the inventory; AddItemTypes registers the client's
    /// item types and ItemStaticData.GetItemType finds them.
    /// </summary>
    public interface UsableItem
    {
        IPromise UseItemDeferred(UseItemArgs args);
    }
}
