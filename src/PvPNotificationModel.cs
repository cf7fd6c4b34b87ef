/*
 * Builds the notification for a PvP battle or for a shielded-player event. For a battle it picks
 * the opponent and chooses victory or defeat text from the local player's side and the event's
 * Victory flag. It adds loot rewards only for a winning attacker and sums the local player's troop
 * losses into a negative PowerChanged. The shield constructor sets a fixed title, the shield icon
 * and a zero power change.
 */
using GameClient;
using GameShared;
using GameShared.Combat;
using System;
using System.Collections.Generic;
using Turbine.Collections;
using GameShared.Map;

public class PvPNotificationModel : GameClient.NotificationModel, IPowerNotificationModel, IRewardNotificationModel
{
    public PvPNotificationModel(PvPCombatEvent pvpCombatEvent)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("BATTLE_REPORT");

        // Only the first attacker and first defender are compared: if the local player is the
        // first defender, the opponent is the first attacker; otherwise it is the first defender.
        Guid other = (PlayerModel.Current.MyPlayer.PlayerId == pvpCombatEvent.Defender[0]) ? pvpCombatEvent.Attacker[0] : pvpCombatEvent.Defender[0];

        string enemyName = pvpCombatEvent.Metadata.Owners[other].Player.Name;

        // show win/loss message
        if (pvpCombatEvent.Victory)
        {
            // Victory is read from the attacker's side: a true flag is a win for the attacker and
            // a loss for the defender, and the else branch below mirrors this.
            if (PlayerModel.Current.MyPlayer.PlayerId == pvpCombatEvent.Attacker[0]) // we're attacking
            {
                DescText = string.Format(local.Get("BATTLE_REPORT_VICTORY"), enemyName);

                List<LootItem> loots;
                // Only a winning attacker gets loot rewards; this constructor sets no reward list
                // for defenders.
                if (pvpCombatEvent.Loot.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out loots))
                {
                    if (loots.Count > 0)
                    {
                        ConfigureItemRewards(loots);
                    }
                }
            }
            else //we're defending
            {
                DescText = string.Format(local.Get("BATTLE_REPORT_DEFEAT"), enemyName);
            }
        }
        else
        {
            if (PlayerModel.Current.MyPlayer.PlayerId == pvpCombatEvent.Attacker[0])
            {
                DescText = string.Format(local.Get("BATTLE_REPORT_DEFEAT"), enemyName);
            }
            else
            {
                DescText = string.Format(local.Get("BATTLE_REPORT_VICTORY"), enemyName);
            }
        }

        long powerChanged = 0L;
        // costing our troops and cmmander to a point where power changed should be negative
        Dictionary<DataID, CombatResolvedTroopDetails> playerDetailList;
        // A player with no entry in Details keeps a power change of zero.
        if (pvpCombatEvent.Details.TryGetValue(PlayerModel.Current.MyPlayer.PlayerId, out playerDetailList))
        {
            TroopTable troopTable = StaticDataProvider.Get<TroopTable>();
            foreach (var kvp in playerDetailList)
            {
                double power = troopTable.Get(kvp.Key).Power;
                long killed = kvp.Value.killed + kvp.Value.Wounded;
                // Killed plus wounded, times troop power, truncated per troop type: 2 killed and 2
                // wounded at power 1.5 subtract 6.
                powerChanged -= (long)(killed * power);
            }
        }

        PowerChanged = powerChanged;

        SpriteName = "icon_attack.png";
    }

    public PvPNotificationModel(PvPShieldedEvent e)
    {
        LocalizationService local = LocalizationService.Current;
        TitleText = local.Get("BATTLE_REPORT");
        SpriteName = "icon_itm_peaceshield.png";
        DescText = "PLAYER_SHIELDED";
        // The shielded event carries no losses here, so the power change is zero and no reward
        // list is set.
        PowerChanged = 0L;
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
            // Wallet-bag items become currency rewards and all others become item rewards; each
            // list is created on first use and otherwise stays null.
            if (itemTable.Get(lootItem.ItemDef).DefaultBag == ReservedDataID.WalletBag)
            {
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
    private void ConfigureXPRewards(List<MarchEventXPInfo> xps)
    {
        foreach (MarchEventXPInfo xp in xps)
        {
            if (xp.XpDef == ReservedDataID.CurrencyLordEXP)
            {
                RewardXPs = new NotifyList<RewardXP>();
                RewardXPs.Add(new RewardXP(xp));
            }
        }
    }
}
