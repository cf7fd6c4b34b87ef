/*
 * Builds the view data for a player-versus-player battle report from a PvPCombatEvent.
 * UpdateMessage fills the list row: id, time, and a victory or defeat preview with its icon,
 * chosen by comparing the local player's side with the event's Victory flag. CalculateDetails
 * builds a CombatData row for each participant, sums the rows into per-side totals through
 * AddParticipantToTotal, and adds up the local player's experience. TriggerInventoryUpdates
 * expires the inventory bag caches the battle may have changed. Property setters go through
 * SetProperty so that bound panels see changes.
 */
using System;
using GameShared;
using GameShared.Player;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using UnityEngine;

namespace GameClient
{
    public class PvPCombatMessage : CombatMessage<PvPCombatEvent>
    {
        /// <summary>
        /// UpdateMessage picks one of these two sprites for PreviewIcon, based on IsVictory.
        /// </summary>
        private static string defeatSpriteName = "icon_pve_defeat.png";
        private static string victorySpriteName = "icon_pve_victory.png";

        private NotifyList<CombatData> defenderCombatData = new NotifyList<CombatData>();
        private NotifyList<CombatData> attackerCombatData = new NotifyList<CombatData>();
        private CombatData defenderCombat;
        private CombatData attackerCombat;
        private long totalExperienceGained;

        public PvPCombatMessage(PvPCombatEvent e)
            : base(e)
        {
        }

        public override void TriggerInventoryUpdates()
        {
            var itemTable = StaticDataProvider.Get<ItemTable>();
            // For each looted item, the default bag from ItemTable is expired. An item that
            // appears many times expires the same bag repeatedly.
            foreach (var list in EventData.Loot.Values)
            {
                foreach (var loot in list)
                {
                    ServiceProvider.Current.GetRequiredService<InventoryCache>()
                        .ExpireBagCache(itemTable.Get(loot.ItemDef).DefaultBag);
                }
            }

            // The wounded bag is expired for every report, whether or not there was loot.
            ServiceProvider.Current.GetRequiredService<InventoryCache>()
                .ExpireBagCache(ReservedDataID.WoundedBag);

            // The trap bag is expired only when the local player is one of the defenders.
            if (EventData.Defender.Contains(PlayerModel.Current.MyPlayer.PlayerId))
            {
                ServiceProvider.Current.GetRequiredService<InventoryCache>()
                .ExpireBagCache(ReservedDataID.TrapBag);
            }
        }

        public override PanelType PanelType
        {
            get { return PanelType.MessagePvpCombat; }
        }

        public NotifyList<CombatData> DefenderCombatData
        {
            get { return defenderCombatData; }
            set
            {
                SetProperty(ref defenderCombatData, value, "DefenderCombatData");
            }
        }

        public CombatData DefenderCombat
        {
            get { return defenderCombat; }
            set
            {
                SetProperty(ref defenderCombat, value, "DefenderCombat");
            }
        }

        public CombatData AttackerCombat
        {
            get { return attackerCombat; }
            set
            {
                SetProperty(ref attackerCombat, value, "AttackerCombat");
            }
        }

        public NotifyList<CombatData> AttackerCombatData
        {
            get { return attackerCombatData; }
            set
            {
                SetProperty(ref attackerCombatData, value, "AttackerCombatData");
            }
        }

        public long TotalExperienceGained
        {
            get { return totalExperienceGained; }
            set { SetProperty(ref totalExperienceGained, value, "TotalExperienceGained"); }
        }

        public override void CalculateDetails()
        {
            // Clearing first lets CalculateDetails run again without duplicating rows. The side
            // totals start over too, because AttackerCombat and DefenderCombat are replaced with
            // new objects below.
            AttackerCombatData.Clear();
            DefenderCombatData.Clear();

            //Combat Details
            var combatDetails = EventData.Details;

            var localization = LocalizationService.Current;

            //Defender Details
            if (EventData.Defender.Count > 0)
            {
                // The defender total is only created when there are defenders. With none,
                // DefenderCombat keeps whatever value it had before.
                DefenderCombat = new CombatData() { Name = localization.Get("BATTLE_DEFENDER", true) };
                foreach (var player in EventData.Defender)
                {
                    var combatData = new CombatData();
                    PlayerMetadata playerMetadata;
                    // A player missing from the metadata owners is shown with the localized
                    // unknown-player name and the default banner, and PlayerId and Tag stay unset.
                    if (EventData.Metadata.Owners.TryGetValue(player, out playerMetadata))
                    {
                        combatData.Name = playerMetadata.Player.Name;
                        combatData.Tag = playerMetadata.Allegiance.Tag;
                        combatData.PlayerId = player;
                        combatData.Banner = new BannerDesc(playerMetadata.Allegiance.Banner);

                        // The side takes the first non-empty allegiance tag it finds. While the
                        // side tag is still empty, each known player overwrites the side tag and
                        // banner.
                        if (string.IsNullOrEmpty(DefenderCombat.Tag))
                        {
                            DefenderCombat.Tag = playerMetadata.Allegiance.Tag;
                            DefenderCombat.Banner = new BannerDesc(playerMetadata.Allegiance.Banner);
                        }
                    }
                    else
                    {
                        combatData.Name = LocalizationService.Current.Get("UNKNOWN_PLAYER_NAME", true);
                        combatData.Banner = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
                    }

                    // A defender with no details entry is still listed and counted, using the
                    // default counts of a new CombatData.
                    if (combatDetails.ContainsKey(player))
                    {
                        combatData.CalculateDetails(combatDetails[player]);
                    }

                    // The totals must be summed before or alongside the list add. Either order
                    // works here, because AddParticipantToTotal reads only the participant's
                    // counts.
                    AddParticipantToTotal(false, combatData);
                    DefenderCombatData.Add(combatData);
                }
            }

            //Attacker Details
            AttackerCombat = new CombatData() { Name = localization.Get("BATTLE_ATTACKER", true) };

            foreach (var player in EventData.Attacker)
            {
                var combatData = new CombatData();
                PlayerMetadata playerMetadata;
                if (EventData.Metadata.Owners.TryGetValue(player, out playerMetadata))
                {
                    combatData.Name = playerMetadata.Player.Name;
                    combatData.Tag = playerMetadata.Allegiance.Tag;
                    combatData.PlayerId = player;
                    combatData.Banner = new BannerDesc(playerMetadata.Allegiance.Banner);

                    if (string.IsNullOrEmpty(AttackerCombat.Tag))
                    {
                        AttackerCombat.Tag = playerMetadata.Allegiance.Tag;
                        AttackerCombat.Banner = new BannerDesc(playerMetadata.Allegiance.Banner);
                    }
                }
                else
                {
                    combatData.Name = localization.Get("UNKNOWN_PLAYER_NAME", true);
                    combatData.Banner = StaticDataProvider.Get<BannerHouseTable>().GetDefaultPlayerBanner();
                }

                // Unlike defenders, an attacker without a details entry is neither listed nor
                // added to the attacker total.
                if (combatDetails.ContainsKey(player))
                {
                    combatData.CalculateDetails(combatDetails[player]);

                    AddParticipantToTotal(true, combatData);
                    AttackerCombatData.Add(combatData);
                }
            }

            // calculate the total experience gained
            var myId = PlayerModel.Current.MyPlayer.PlayerId;
            // Sums every experience entry of the local player; for example, entries of 30 and 45
            // give 75. With no entry, TotalExperienceGained keeps its earlier value.
            if (EventData.Experience.ContainsKey(myId))
            {
                var xpList = EventData.Experience[myId];
                long totalXP = 0;
                foreach (var xp in xpList)
                {
                    totalXP += xp.Quantity;
                }
                TotalExperienceGained = totalXP;
            }
        }

        private void AddParticipantToTotal(bool isAttacker, CombatData participant)
        {
            // The side total must already exist, so this is only valid while CalculateDetails is
            // running, after it has created that side's CombatData.
            CombatData combat = isAttacker ? AttackerCombat : DefenderCombat;
            combat.Troops.Deployed += participant.Troops.Deployed;
            combat.Troops.KilledTotal += participant.Troops.KilledTotal;
            combat.Troops.SurvivedTotal += participant.Troops.SurvivedTotal;
            combat.Troops.WoundedTotal += participant.Troops.WoundedTotal;

            // Traps are summed only into the defender total; attacker rows never add trap counts.
            if (!isAttacker) // add traps
            {
                combat.Traps.Deployed += participant.Traps.Deployed;
                combat.Traps.KilledTotal += participant.Traps.KilledTotal;
                combat.Traps.SurvivedTotal += participant.Traps.SurvivedTotal;
                combat.Traps.WoundedTotal += participant.Traps.WoundedTotal;
            }
        }

        protected override void UpdateMessage()
        {
            MessageId = EventData.Id;
            Timestamp = EventData.Timestamp;
            // Subject gets the raw key text, while Preview below is localized here.
            Subject = "BATTLE_REPORT";

            PlayerInfo myPlayer = PlayerModel.Current.MyPlayer;
            // Victory is read from the attacker's point of view. Attacker with Victory true gives
            // IsVictory true; defender with Victory true gives false; defender with Victory false
            // gives true. A null local player counts as a defender.
            bool isAttacker = (myPlayer != null && EventData.Attacker.Contains(myPlayer.PlayerId));
            IsVictory = isAttacker == EventData.Victory;

            CombatDetails = EventData.Details;

            LocalizationService localization = LocalizationService.Current;
            if (IsVictory)
            {
                Preview = localization.Get("BATTLE_VICTORY", true);
                PreviewIcon = victorySpriteName;
            }
            else
            {
                Preview = localization.Get("BATTLE_DEFEAT", true);
                PreviewIcon = defeatSpriteName;
            }
        }
    }
}
