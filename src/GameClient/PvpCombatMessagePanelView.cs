/*
 * Fills a bindable view of a player-versus-player combat report, including the SoP siege variant,
 * from the base class's Message. Refresh sets IsSoP and the seat first, then the result text, and
 * stops early when there is no message. Otherwise it calls UpdatePlayerInfo before
 * UpdateTroopInfo, because the troop step chooses sides from the IsAttacker value the first step
 * sets. UpdateResourcesInfo then nets loot into four currency totals. Wall values and labels are
 * written last, just before base.Refresh.
 */
namespace GameClient
{
    using GameShared;
    using GameShared.Combat;
    using System;
    using System.Collections.Generic;
    using Turbine;
    using Turbine.Collections;
    using Turbine.Logging;
    using Turbine.Unity;
    using UnityEngine;

    public class PvpCombatMessagePanelView : CombatMessagePanelView
    {
        public PvpCombatMessagePanelView() : base() { }

        public long AttackerRemainingTroops
        {
            get
            {
                return attackerRemainingTroops;
            }
            set
            {
                SetProperty(ref attackerRemainingTroops, value, "AttackerRemainingTroops");
            }
        }

        private long attackerRemainingTroops;

        public string ResourcesHeaderText
        {
            get
            {
                return resourcesHeaderText;
            }
            set
            {
                SetProperty(ref resourcesHeaderText, value, "ResourcesHeaderText");
            }
        }

        private string resourcesHeaderText = string.Empty;

        /// <summary>
        /// Backing store for Title; since it is public, assigning it directly skips SetProperty.
        /// </summary>
        public string title = string.Empty;

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                SetProperty(ref title, value, "Title");
            }
        }

        public bool IsAttacker
        {
            get
            {
                return isAttacker;
            }
            set
            {
                SetProperty(ref isAttacker, value, "IsAttacker");
            }
        }

        private bool isAttacker;

        public bool IsRally
        {
            get
            {
                return isRally;
            }
            set
            {
                SetProperty(ref isRally, value, "IsRally");
            }
        }

        private bool isRally;

        public bool ShowDefenderTroopCounts
        {
            get
            {
                return showDefenderTroopCounts;
            }
            set
            {
                SetProperty(ref showDefenderTroopCounts, value, "ShowDefenderTroopCounts");
            }
        }

        private bool showDefenderTroopCounts;

        public long ResourcesGainedFood
        {
            get
            {
                return resourcesGainedFood;
            }
            set
            {
                SetProperty(ref resourcesGainedFood, value, "ResourcesGainedFood");
            }
        }

        private long resourcesGainedFood;

        public long ResourcesGainedLumber
        {
            get
            {
                return resourcesGainedLumber;
            }
            set
            {
                SetProperty(ref resourcesGainedLumber, value, "ResourcesGainedLumber");
            }
        }

        private long resourcesGainedLumber;

        public long ResourcesGainedStone
        {
            get
            {
                return resourcesGainedStone;
            }
            set
            {
                SetProperty(ref resourcesGainedStone, value, "ResourcesGainedStone");
            }
        }

        private long resourcesGainedStone;

        public long ResourcesGainedIron
        {
            get
            {
                return resourcesGainedIron;
            }
            set
            {
                SetProperty(ref resourcesGainedIron, value, "ResourcesGainedIron");
            }
        }

        private long resourcesGainedIron;

        public float WallOldPercent
        {
            get
            {
                return wallOldPercent;
            }
            set
            {
                SetProperty(ref wallOldPercent, value, "WallOldPercent");
            }
        }

        private float wallOldPercent;

        public float WallNewPercent
        {
            get
            {
                return wallNewPercent;
            }
            set
            {
                SetProperty(ref wallNewPercent, value, "WallNewPercent");
            }
        }

        private float wallNewPercent;

        public string WallHealthLabel
        {
            get
            {
                return wallHealthLabel;
            }
            set
            {
                SetProperty(ref wallHealthLabel, value, "WallHealthLabel");
            }
        }

        private string wallHealthLabel;

        public string WallDamageLabel
        {
            get
            {
                return wallDamageLabel;
            }
            set
            {
                SetProperty(ref wallDamageLabel, value, "WallDamageLabel");
            }
        }

        private string wallDamageLabel;

        public CombatMessage<PvPCombatEvent>.CombatData MyData
        {
            get
            {
                return myData;
            }
            set
            {
                SetProperty(ref myData, value, "MyData");
            }
        }

        private CombatMessage<PvPCombatEvent>.CombatData myData;

        public CombatMessage<PvPCombatEvent>.CombatData EnemyData
        {
            get
            {
                return enemyData;
            }
            set
            {
                SetProperty(ref enemyData, value, "EnemyData");
            }
        }

        private CombatMessage<PvPCombatEvent>.CombatData enemyData;

        public NotifyList<CombatMessage<PvPCombatEvent>.CombatData> MyTeam
        {
            get
            {
                return myTeam;
            }
            set
            {
                SetProperty(ref myTeam, value, "MyTeam");
            }
        }

        private NotifyList<CombatMessage<PvPCombatEvent>.CombatData> myTeam;

        public NotifyList<CombatMessage<PvPCombatEvent>.CombatData> EnemyTeam
        {
            get
            {
                return enemyTeam;
            }
            set
            {
                SetProperty(ref enemyTeam, value, "EnemyTeam");
            }
        }

        private NotifyList<CombatMessage<PvPCombatEvent>.CombatData> enemyTeam;

        protected override void Refresh()
        {
            // A null Message stays null through the cast, but a non-null Message of another type
            // throws here.
            var pvpMessage  = (PvPCombatMessage)Message;
            IsSoP           = pvpMessage is SoPPvPCombatMessage;

            // SeatDef is set only for SoP messages; for other messages it keeps any earlier value.
            if(IsSoP)
                SeatDef     = ((SoPPvPCombatEvent)pvpMessage.EventData).SeatData;

            // Called before the null check so that an empty message still resets the result color
            // and text.
            UpdateResultText(pvpMessage);

            if (pvpMessage == null)
            {
                return;
            }

            UpdatePlayerInfo(pvpMessage);
            UpdateTroopInfo(pvpMessage);
            UpdateResourcesInfo(pvpMessage);

            Location            = pvpMessage.EventData.Location;
            WallOldPercent      = pvpMessage.EventData.WallHealthOld;
            WallNewPercent      = pvpMessage.EventData.WallHealthNew;

            // When the wall did not change, the label shows the localized UNKNOWN text instead of
            // "-0%".
            var skipChange      = WallOldPercent == WallNewPercent;

            // Wall values are fractions scaled by 100: old 0.8 and new 0.65 give "-15%". The
            // "0.##" format drops trailing zeros and keeps at most two decimals.
            WallDamageLabel     = string.Format("{0} ({1})", LocalizationService.Current.Get("PROPERTY_WALL_STRENGTH"), skipChange ? LocalizationService.Current.Get("UNKNOWN") : string.Format("-{0:0.##}%", (WallOldPercent - WallNewPercent) * 100.0f));
            // WallNewPercent 0.65 gives "65", inserted as {0} into the localized WALL_HEALTH_LEFT
            // format string.
            WallHealthLabel     = string.Format(LocalizationService.Current.Get("WALL_HEALTH_LEFT"), string.Format("{0:0.##}", WallNewPercent * 100f));

            base.Refresh();
        }

        private void UpdateResultText(PvPCombatMessage message)
        {
            // Tests the Message property, not the parameter, so the null case matches the caller's
            // early return.
            if (Message == null)
            {
                // Reset all fields
                ResultColor = Color.white;
                ResultText = string.Empty;
            }
            else if(IsSoP)
            {
                ResultColor = Color.white;
                ResultText = LocalizationService.Current.Get("SIEGE_RESULTS");
            }
            else if (message.IsVictory)
            {
                ResultColor = Color.green;
                ResultText = LocalizationService.Current.Get("BATTLE_WON");
            }
            else
            {
                ResultColor = Color.red;
                ResultText = LocalizationService.Current.Get("BATTLE_LOST");
            }
        }

        private void UpdatePlayerInfo(PvPCombatMessage message)
        {
            // Reset first so that a stale true from an earlier message does not survive when the
            // player is not found.
            IsAttacker = false;
            foreach (var attacker in message.EventData.Attacker)
            {
                if (attacker == PlayerModel.Current.MyPlayer.PlayerId)
                {
                    IsAttacker = true;
                    break;
                }
            }
            
            // Title and ResourcesHeaderText get these strings as written, without passing them
            // through LocalizationService.Current.Get.
            if(IsSoP)
                 Title =  "SIEGE_RESULTS";
            else 
                 Title = IsAttacker ? "TILE_ATTACK" : "TITLE_DEFENSE";

            ResourcesHeaderText = IsAttacker ? "RESOURCES_GAINED" : "RESOURCES_LOST";
        }

        private void UpdateTroopInfo(PvPCombatMessage message)
        {
            // Calculate combat values before using
            message.CalculateDetails();

            if (IsAttacker)
            {
                MyData = message.AttackerCombat;
                EnemyData = message.DefenderCombat;

                MyTeam = message.AttackerCombatData;
                // IsRally is only assigned on the attacker side; as a defender it keeps its
                // previous value. An attacking team with more than one entry counts as a rally.
                IsRally = MyTeam.Count > 1;
                EnemyTeam = message.DefenderCombatData;
            }
            else
            {
                MyData = message.DefenderCombat;
                EnemyData = message.AttackerCombat;

                MyTeam = message.DefenderCombatData;
                EnemyTeam = message.AttackerCombatData;
            }

            // Always taken from the attacker's side, whichever side the local player is on.
            AttackerRemainingTroops = message.AttackerCombat.Troops.SurvivedTotal;

            // Checks membership in Attacker directly, which gives the same answer as IsAttacker
            // set earlier. Example: a lost attack with 0 survivors hides defender counts, while 3
            // survivors keeps them shown.
            if (message.EventData.Attacker.Contains(PlayerModel.Current.MyPlayer.PlayerId) && !message.IsVictory)
            {
                // Player lost when they are an attacker, hide defender troop counts if their attacking force has been wiped out
                ShowDefenderTroopCounts = AttackerRemainingTroops > 0;
            }
            else
            {
                ShowDefenderTroopCounts = true;
            }
        }

        private void UpdateResourcesInfo(PvPCombatMessage message)
        {
            // Zeroed first, because the loop below only adds to these totals.
            ResourcesGainedFood = 0;
            ResourcesGainedIron = 0;
            ResourcesGainedLumber = 0;
            ResourcesGainedStone = 0;

            Dictionary<Guid, List<LootItem>> loot = message.EventData.Loot;
            if (loot.Count > 0)
            {
                foreach (KeyValuePair<Guid, List<LootItem>> entry in loot)
                {
                    // Replaced on each entry, so after the loop LootList holds only the last
                    // enumerated entry's items.
                    LootList = new NotifyList<LootItem>(entry.Value);

                    bool isCurrentPlayer = entry.Key == PlayerModel.Current.MyPlayer.PlayerId;
                    // The local player's loot counts as a gain and every other entry as a loss.
                    // For a defender whose only entry belongs to an attacker taking 500 food,
                    // ResourcesGainedFood ends at -500.
                    int valueModifier = isCurrentPlayer ? 1 : -1;

                    for (int i = 0; i < lootList.Count; i++)
                    {
                        LootItem lootItem = lootList[i];
                        var value = lootItem.Quantity * valueModifier;
                        // Only these four currency ids are totalled; any other item adds nothing
                        // to the totals.
                        if (GameShared.ReservedDataID.CurrencyFood == lootItem.ItemDef)
                        {
                            ResourcesGainedFood += value;
                        }
                        else if (GameShared.ReservedDataID.CurrencyWood == lootItem.ItemDef)
                        {
                            ResourcesGainedLumber += value;
                        }
                        else if (GameShared.ReservedDataID.CurrencyStone == lootItem.ItemDef)
                        {
                            ResourcesGainedStone += value;
                        }
                        else if (GameShared.ReservedDataID.CurrencyIron == lootItem.ItemDef)
                        {
                            ResourcesGainedIron += value;
                        }
                    }
                }
            }
            else
            {
                // With no loot at all, the list is cleared and all four totals stay at 0.
                LootList = null;
            }
        }
    }
}
