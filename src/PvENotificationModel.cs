/*
 * Builds the notification for a PvE battle: title and summary text, the local player's lost power,
 * and any loot and experience earned. Seat-of-power fights use the seat owner's name and may show
 * a conquer message. Other fights look up the monster's friendly name in static data and include
 * the event's level. Power loss and rewards come from the event's per-player dictionaries, keyed
 * by the local player's id, and each reward list stays null when there is nothing of that kind.
 */
using System.Collections.Generic;
using GameClient;
using GameClient.SeatsOfPower;
using GameShared;
using GameShared.Combat;
using GameShared.Map;
using Turbine;
using Turbine.Collections;
using Turbine.Logging;

public class PvENotificationModel : GameClient.NotificationModel, IPowerNotificationModel, IRewardNotificationModel
{
    public PvENotificationModel(PvECombatEvent pveCombatEvent)
    {
        LocalizationService local = LocalizationService.Current;
        string monsterName = string.Empty;

        if (pveCombatEvent is SoPPvECombatEvent)
        {
            SoPPvECombatEvent soPCombatEvent = pveCombatEvent as SoPPvECombatEvent;
            // The owner name is passed through local.Get below, so it is treated as a localization
            // key.
            monsterName = soPCombatEvent.SeatData.OwnerName;
            TitleText = local.Get("SOP_PVE_REPORT");

            // Conquest needs both a win and seat health at or below zero; a win that leaves health
            // above zero gets the plain victory text.
            if (soPCombatEvent.HealthNew <= 0 && soPCombatEvent.Victory)
            {
                DescText = string.Format(local.Get("SOP_PVE_BATTLE_SUMMARY"), local.Get(monsterName), local.Get("SOP_BATTLE_CONQUER_VICTORY"));
            }
            else
            {
                DescText = string.Format(local.Get("SOP_PVE_BATTLE_SUMMARY"), local.Get(monsterName), pveCombatEvent.Victory ? local.Get("SOP_BATTLE_VICTORY") : local.Get("SOP_BATTLE_DEFEAT"));
            }
        }
        else
        {
            MonstersTable monstersTable = StaticDataProvider.Get<MonstersTable>();
            PvEMonsterDef monsterObject = new PvEMonsterDef();
            // On a miss TryGet may overwrite monsterObject, so FriendlyName is read only
            // when it holds a value.
            if (!monstersTable.TryGet(pveCombatEvent.NPC, out monsterObject))
            {
                LogManager.GetLogger<PvENotificationModel>().Error("Monster static data not found for {0}", pveCombatEvent.NPC.Name);
            }

            monsterName = monsterObject != null ? monsterObject.FriendlyName : string.Empty;

            TitleText = local.Get("MONSTER_REPORT");

            // The format slots are the level, the monster name and the victory or defeat text, in
            // that order.
            DescText = string.Format(local.Get("BATTLE_SUMMARY"), pveCombatEvent.Level, local.Get(monsterName), pveCombatEvent.Victory ? local.Get("BATTLE_VICTORY") : local.Get("BATTLE_DEFEAT"));
        }

        long powerChanged = 0;
        //cost our troops and cmmander to a point where power changed should be negative
        Dictionary<DataID, CombatResolvedTroopDetails> playerDetailList;
        // A player with no entry in Details gets a power change of zero.
        if (pveCombatEvent.Details.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out playerDetailList))
        {
            TroopTable troopTable = StaticDataProvider.Get<TroopTable>();
            foreach (var kvp in playerDetailList)
            {
                double power = troopTable.Get(kvp.Key).Power;
                // Wounded troops count as lost power just like killed ones.
                long killed = kvp.Value.killed + kvp.Value.Wounded;
                // Each troop type's loss is truncated separately: 3 killed and 1 wounded at power
                // 2.5 subtract 10, while 1 lost at power 2.5 subtracts 2.
                powerChanged -= (long)(killed * power);
            }
        }

        this.PowerChanged = powerChanged;

        SpriteName = "icon_attack.png";

        // configure rewards
        List<LootItem> loots;
        if (pveCombatEvent.Loot.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out loots))
        {
            // An empty loot list leaves both item reward lists null.
            if (loots.Count > 0)
            {
                ConfigureItemRewards(loots);
            }
        }

        Dictionary<string, long> xps;
        if (pveCombatEvent.Experience.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out xps))
        {
            if (xps.Count > 0)
            {
                ConfigureXPRewards(xps);
            }
        }
    }

    public NotifyList<RewardCurrency> RewardCurrencies { get; set; }

    public NotifyList<RewardItem> RewardItems { get; set; }

    public NotifyList<RewardXP> RewardXPs { get; set; }

    public long PowerChanged { get; set; }

    private void ConfigureItemRewards(List<LootItem> items)
    {
        ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

        foreach (LootItem lootItem in items)
        {
            // Items whose default bag is the wallet are shown as currency; all other items are
            // shown as items.
            if (itemTable.Get(lootItem.ItemDef).DefaultBag == ReservedDataID.WalletBag)
            {
                if (RewardCurrencies == null)
                {
                    // Created on first use, so each list stays null when no loot of its kind
                    // appears.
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

    private void ConfigureXPRewards(Dictionary<string, long> xps)
    {
        long totalXP = 0;

        // Every experience entry is summed into one reward: entries of 100 and 50 give a single
        // CurrencyLordEXP reward of 150.
        foreach (KeyValuePair<string, long> entry in xps)
        {
            totalXP += entry.Value;
        }

        // A zero total leaves RewardXPs null.
        if (totalXP != 0)
        {
            RewardXPs = new NotifyList<RewardXP>();
            RewardXPs.Add(new RewardXP(ReservedDataID.CurrencyLordEXP, totalXP));
        }
    }
}
