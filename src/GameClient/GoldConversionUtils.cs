/*
 * Prices time and item costs in gold, using constants and item tables from static data.
 * SecondsToGold applies a power curve to a duration. CalculateInstantCost adds that result to the
 * gold value of each listed cost, which is converted through the currency or item model according
 * to the item's default bag.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.Logging;

namespace GameClient
{
    public static class GoldConversionUtils
    {
        static readonly DataID Constant_TimeToGold1 = new DataID("TimeToGoldC1");
        static readonly DataID Constant_TimeToGold2 = new DataID("TimeToGoldC2");

        public static long SecondsToGold(double seconds)
        {
            // Only exactly zero maps to zero; any other duration is charged at least 1 gold.
            if (seconds == 0)
            {
                return 0;
            }

            var constantData = StaticDataProvider.Get<GameConstantTable>();
            var timeToGoldC1 = constantData.Get(Constant_TimeToGold1).Value;
            var timeToGoldC2 = constantData.Get(Constant_TimeToGold2).Value;

            // Example: with constants 2 and 0.5, 100 seconds costs floor(2 * 100^0.5) = 20 gold;
            // 0.01 seconds floors to 0 and is then raised to 1.
            long cost = Convert.ToInt64(Math.Floor(timeToGoldC1 * Math.Pow(seconds, timeToGoldC2)));

            return Math.Max(1, cost);
        }

        /// <summary>
        /// Take time costs and item costs, and calculate the cost in gold
        /// </summary>
        public static long CalculateInstantCost(List<ItemQuantity> currencyCosts, double actionSeconds, int actionIterations = 1)
        {
            long timeGold = SecondsToGold(actionSeconds);
            double currencyGold = 0;
            var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();
            var itemModel = ServiceProvider.Current.GetRequiredService<ItemModel>();

            //convert costs to gold
            for(int i = 0; i < currencyCosts.Count; i++)
            {
                var itemData = StaticDataProvider.Get<ItemTable>();
                ItemQuantity cost = currencyCosts[i];
                Item item = itemData.Get(cost.Item);

                if (item.DefaultBag == ReservedDataID.WalletBag)
                {
                    // Quantities scale with actionIterations, but the time cost above is computed
                    // only once, for actionSeconds.
                    currencyGold += currencyModel.CurrencyToGold(cost.Item, cost.RealQuantity * actionIterations);
                }
                else if (item.DefaultBag == ReservedDataID.ItemBag)
                {
                    currencyGold += itemModel.ItemToGold(cost.Item, cost.RealQuantity * actionIterations);
                }
                else
                {
                    // A cost whose item sits in any other bag is logged and adds nothing to the
                    // total.
                    LogManager.GetLogger<ResearchDetailPanelView>().Error("Cannot find bag containing {0} for research cost calculation in GoldConversionUtils", cost.Item.Name);
                }
            }
            // Currency gold is summed as a double and rounded half up once at the end: 1.3 + 2.4 =
            // 3.7 becomes 4, which is then added to the time gold.
            long totalInstantCost = (Convert.ToInt64(Math.Floor(currencyGold+0.5))) + timeGold;
            return totalInstantCost;
        }
    }
}
