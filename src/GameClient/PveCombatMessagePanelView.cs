/*
 * Fills a bindable view of a player-versus-monster combat report from the base class's Message.
 * Refresh casts Message to PvECombatMessage and calls CalculateDetails before it reads any totals.
 * It then either looks up the monster's static data, or, for SoP messages, reads seat and health
 * values from the event. Troop totals, the local player's loot and the location follow, and
 * base.Refresh is called last. Each setter stores its value through the base class's SetProperty
 * with the property's own name as a string.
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

    public class PveCombatMessagePanelView : CombatMessagePanelView
    {
        public PveCombatMessagePanelView() : base()
        {
        }

        public PvEMonsterDef MonsterDef
        {
            get
            {
                return monsterDef;
            }
            set
            {
                SetProperty(ref monsterDef, value, "MonsterDef");
            }
        }

        private PvEMonsterDef monsterDef;

        public string MonsterLevel
        {
            get
            {
                return monsterLevel;
            }
            set
            {
                SetProperty(ref monsterLevel, value, "MonsterLevel");
            }
        }

        private string monsterLevel = string.Empty;

        public long WoundedTroops
        {
            get
            {
                return woundedTroops;
            }
            set
            {
                SetProperty(ref woundedTroops, value, "WoundedTroops");
            }
        }

        private long woundedTroops;

        public long RemainingTroops
        {
            get
            {
                return remainingTroops;
            }
            set
            {
                SetProperty(ref remainingTroops, value, "RemainingTroops");
            }
        }

        private long remainingTroops;

        public bool IsVictory
        {
            get
            {
                return isVictory;
            }
            set
            {
                SetProperty(ref isVictory, value, "IsVictory");
                // Runs on every assignment, including one with an unchanged value, and reads back
                // the value just stored. Only ResultText is rewritten here; ResultColor keeps
                // whatever it held before.
                if (IsVictory)
                {
                    ResultText = LocalizationService.Current.Get("BATTLE_WON");
                }
                else
                {
                    ResultText = LocalizationService.Current.Get("BATTLE_LOST");
                }
            }
        }

        private bool isVictory;

        public CombatMessage<PvECombatEvent>.CombatData PlayerCombatData
        {
            get
            {
                return playerCombatData;
            }
            set
            {
                SetProperty(ref playerCombatData, value, "PlayerCombatData");
            }
        }

        private CombatMessage<PvECombatEvent>.CombatData playerCombatData;

        public float HealthNew
        {
            get
            {
                return healthNew;
            }
            set
            {
                SetProperty(ref healthNew, value, "HealthNew");
            }
        }

        private float healthNew;

        public float HealthOld
        {
            get
            {
                return healthOld;
            }
            set
            {
                SetProperty(ref healthOld, value, "HealthOld");
            }
        }

        private float healthOld;

        public string HealthLabel
        {
            get
            {
                return healthLabel;
            }
            set
            {
                SetProperty(ref healthLabel, value, "HealthLabel");
            }
        }

        private string healthLabel;

        public string DamageLabel
        {
            get
            {
                return damageLabel;
            }
            set
            {
                SetProperty(ref damageLabel, value, "DamageLabel");
            }
        }

        private string damageLabel;

        protected override void Refresh()
        {
            // With no message, only the result and monster fields are reset before returning.
            // Troop counts, health values, seat, loot and location keep their previous values, and
            // base.Refresh is not called.
            if (Message == null)
            {
                // Reset all fields
                ResultColor = Color.white;
                ResultText = string.Empty;
                MonsterDef = null;
                MonsterLevel = string.Empty;
                return;
            }

            // A hard cast, so a non-null Message of any other type throws InvalidCastException
            // rather than being skipped.
            var pveMessage = (PvECombatMessage)Message;
            // IsSoP picks the branch below: the SoP subclass shows seat and health figures in
            // place of a monster.
            IsSoP = pveMessage is SoPPvECombatMessage;

            // Calculate derived data
            pveMessage.CalculateDetails();

            // Set fields
            IsVictory = pveMessage.IsVictory;

            // A normal monster fight clears SeatDef so no siege seat from an earlier message stays
            // bound.
            if(!IsSoP)
            {
                SeatDef = null;

                var monstersTable = StaticDataProvider.Get<MonstersTable>();
                PvEMonsterDef monsterDef;

                if (monstersTable.TryGet(pveMessage.EventData.NPC, out monsterDef))
                {
                    MonsterDef = monsterDef;
                }
                else
                {
                    // On a failed lookup the error is logged and MonsterDef is not cleared, so the
                    // previous monster stays shown.
                    LogManager.GetLogger<PveCombatMessagePanelView>().Error("Monster static data not found for {0}", pveMessage.EventData.NPC.Name);
                }
            }

            else
            {
                // Cleared so a monster from an earlier non-SoP message is not shown alongside the
                // seat.
                MonsterDef = null;

                // Assumes every SoP message carries a SoPPvECombatEvent; any other event type
                // throws here.
                var combatEvent = (SoPPvECombatEvent)pveMessage.EventData;

                SeatDef         = combatEvent.SeatData;

                // The two health values must be stored before the labels below, which read them
                // back through the properties.
                HealthNew       = (float)combatEvent.HealthNew;
                HealthOld       = (float)combatEvent.HealthOld;

                // Health is treated as a fraction and scaled by 100: HealthOld 0.75 and HealthNew
                // 0.5 give "-25.00%". The "0.00##" format keeps at least two decimals and at most
                // four.
                DamageLabel     = string.Format("{0} ({1})", LocalizationService.Current.Get("PVE_TROOPS_REMAINING"), string.Format("-{0:0.00##}%", (HealthOld - HealthNew) * 100.0f));
                // The localized WALL_HEALTH_LEFT text is itself the format string and receives the
                // percentage as {0}. The "00.##" format pads to two digits, so 0.5 gives "50" and
                // 0.05 gives "05".
                HealthLabel     = string.Format(LocalizationService.Current.Get("WALL_HEALTH_LEFT"), string.Format("{0:00.##}", HealthNew * 100f));
            }

            PlayerCombatData    = pveMessage.PlayerCombatData;

            // Totals add the three unit groups: 10 infantry, 5 mounted and 0 ranged wounded give
            // WoundedTroops 15.
            WoundedTroops       = pveMessage.PlayerCombatData.Infantry.WoundedTotal + pveMessage.PlayerCombatData.Mounted.WoundedTotal + pveMessage.PlayerCombatData.Ranged.WoundedTotal;
            RemainingTroops     = pveMessage.PlayerCombatData.Infantry.SurvivedTotal + pveMessage.PlayerCombatData.Mounted.SurvivedTotal + pveMessage.PlayerCombatData.Ranged.SurvivedTotal;

            // Get the Loot list for local player
            Dictionary<Guid, List<LootItem>> loot = pveMessage.EventData.Loot;
            // Loot is keyed by player id, and only the local player's entry is shown, wrapped in a
            // new NotifyList. With no entry, LootList is cleared rather than left holding an older
            // list.
            if (loot.ContainsKey(PlayerModel.Current.MyPlayer.PlayerId))
            {
                LootList = new NotifyList<LootItem>(loot[PlayerModel.Current.MyPlayer.PlayerId]);
            }
            else
            {
                LootList = null;
            }

            // Set the location
            Location = pveMessage.EventData.Location;

            // Called only after every field above is set, so the base sees the finished state.
            base.Refresh();
        }
    }
}
