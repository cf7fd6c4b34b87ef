/*
 * Wraps a currency reward built from either a service item or a loot item. Each constructor
 * resolves the static item record from the item table, copies quantity and level, then gets or
 * creates the matching currency model entry keyed by that record's DID.
 */
using ServiceClients.Shared;
using GameShared;
using Turbine;

namespace GameClient
{
    public class RewardCurrency
    {
        public GameShared.Item ItemStaticData
        {
            get;
            private set;
        }

        public CurrencyModelEntry ModelEntry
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

        public RewardCurrency(ServiceClients.Shared.Item item)
        {
            var itemTable = StaticDataProvider.Get<ItemTable>();
            ItemStaticData = itemTable.Get(item.Def); 
            Quantity = item.Quantity;
            Level = item.Level;

            // ItemStaticData must be assigned before this line because the currency model key
            // comes from its DID, cast to long.
            ModelEntry = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry((long)ItemStaticData.DID);
        }

        public RewardCurrency(LootItem item)
        {
            var itemTable = StaticDataProvider.Get<ItemTable>();
            ItemStaticData = itemTable.Get((long)item.ItemDef); 
            Quantity = item.Quantity;
            // Loot items have no level field, so their quality fills Level.
            Level = item.Quality;
            ModelEntry = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry((long)ItemStaticData.DID);
        }
    }
}
