/*
 * Wraps an item reward with its static record, quantity, level and item model entry. It can be
 * built from a service item, a loot item, or an already resolved static record. The first two
 * constructors look the record up in the item table and get or create the model entry.
 */
using ServiceClients.Shared;
using GameShared;
using Turbine;

namespace GameClient
{
    public class RewardItem
    {
        public GameShared.Item ItemStaticData
        {
            get;
            private set;
        }

        public ItemModelEntry ModelEntry
        {
            get;
            private set;
        }

        public long Quantity
        {
            get;
            private set;
        }

        public int Level
        {
            get;
            private set;
        }

        public RewardItem(ServiceClients.Shared.Item item)
        {
            var itemTable = StaticDataProvider.Get<ItemTable>();
            ItemStaticData = itemTable.Get(item.Def); 
            Quantity = item.Quantity;
            Level = item.Level;

            // Only the DID varies between rewards; the three trailing arguments are always passed
            // as zero.
            ModelEntry = ServiceProvider.Current.GetRequiredService<ItemModel>().GetOrCreateItemEntry(ItemStaticData.DID, 0, 0, 0);
        }

        public RewardItem(LootItem item)
        {
            var itemTable = StaticDataProvider.Get<ItemTable>();
            ItemStaticData = itemTable.Get((long)item.ItemDef); 
            Quantity = item.Quantity;
            // Loot items have no level field, so their quality fills Level.
            Level = item.Quality;
            ModelEntry = ServiceProvider.Current.GetRequiredService<ItemModel>().GetOrCreateItemEntry(ItemStaticData.DID, 0, 0, 0);
        }

        /// <summary>
        /// No table lookup and no model lookup happen here, so ModelEntry stays null for rewards
        /// built this way.
        /// </summary>
        public RewardItem(GameShared.Item item, long amount, int level)
        {
            ItemStaticData = item;
            Quantity = amount;
            Level = level;
        }
    }
}
