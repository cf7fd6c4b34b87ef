/*
 * Builds a gather-report notice from a gather event. The title is localized, and the description
 * is the event location's x and y, truncated to whole numbers. Only the loot belonging to the
 * current player is used: each loot entry becomes a currency reward or an item reward, depending
 * on its item's default bag.
 */
using System.Collections.Generic;
using GameClient;
using GameShared;
using Turbine.Collections;

/// <summary>
/// Notice of a gathering march's result: where it gathered, and the resources and items it brought.
/// </summary>
public class GatherNotificationModel : GameClient.NotificationModel, IRewardNotificationModel
{
    public GatherNotificationModel(GatherEvent gatherEvent)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("GATHER_REPORT");
        // The int casts truncate toward zero, so a location of (12.7, -3.4) is shown as "12,-3".
        DescText = string.Format("{0},{1}", (int)gatherEvent.Location.x, (int)gatherEvent.Location.y);
        SpriteName = "icon_gather.png";

        List<LootItem> loots;
        // Loot is keyed by player id; when the current player has no entry, both reward lists stay
        // null.
        if (gatherEvent.Loot.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out loots))
        {
            ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
            foreach (LootItem lootItem in loots)
            {
                // Wallet loot is shown as currency, the rest as items.
                if (itemTable.Get(lootItem.ItemDef).DefaultBag == ReservedDataID.WalletBag)
                {
                    // Each list is created only when its first entry arrives, so a kind of reward
                    // with no loot leaves its list null rather than empty.
                    if (RewardCurrencies == null)
                    {
                        RewardCurrencies = new NotifyList<RewardCurrency>();
                    }
                    RewardCurrencies.Add(new RewardCurrency(lootItem));
                }
                else
                {
                    if (RewardItems == null)
                    {
                        RewardItems = new NotifyList<RewardItem>();
                    }
                    RewardItems.Add(new RewardItem(lootItem));
                }
            }
        }
    }

    public NotifyList<RewardCurrency> RewardCurrencies { get; set; }

    public NotifyList<RewardItem> RewardItems { get; set; }

    public NotifyList<RewardXP> RewardXPs { get; set; }
}
