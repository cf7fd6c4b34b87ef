/*
 * Builds a daily-reward notice by looking up each claimed item's static definition. Items whose
 * default bag is the wallet become currency rewards, and every other item becomes an item reward.
 */
using System.Collections.Generic;
using GameClient;
using GameShared;
using Turbine.Collections;

/// <summary>
/// Notice of the daily login reward claimed: the resources and items it gave.
/// </summary>
public class DailyRewardNotificationModel : GameClient.NotificationModel, IRewardNotificationModel
{
    public DailyRewardNotificationModel(IList<ServiceClients.Shared.Item> items)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("DAILY_REWARD_CLAIMED");

        ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
        foreach (ServiceClients.Shared.Item item in items)
        {
            if (itemTable.Get(item.Def).DefaultBag == ReservedDataID.WalletBag)
            {
                // Each list is created only when its first entry arrives. A claim with no wallet
                // items leaves RewardCurrencies null, and an empty items list leaves both lists
                // null.
                if (RewardCurrencies == null)
                {
                    RewardCurrencies = new NotifyList<RewardCurrency>();
                }
                RewardCurrencies.Add(new RewardCurrency(item));
            }
            else
            {
                if (RewardItems == null)
                {
                    RewardItems = new NotifyList<RewardItem>();
                }
                RewardItems.Add(new RewardItem(item));
            }
        }
    }

    public NotifyList<RewardCurrency> RewardCurrencies { get; set; }

    public NotifyList<RewardItem> RewardItems { get; set; }

    /// <summary>
    /// The constructor never sets this, so it stays null unless something outside assigns it.
    /// </summary>
    public NotifyList<RewardXP> RewardXPs { get; set; }
}
