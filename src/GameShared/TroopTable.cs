/*
 * Stores troop definitions with their sound, power and upkeep modifier tables, and derives stat
 * percentages per class after import. PostProc finds the highest attack, defense and health for
 * each CombatClass, then sets every troop's percentages relative to those maxima. Verify requires
 * unique healing priorities. GetIDForHighestTierTroop picks the top-tier troop from a list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using GameShared.Combat;


namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraImporters(new[] { typeof(SoundAssociationTable),
                                     typeof(TroopPowerTable),
                                     typeof(TroopUpkeepPropertyModderTable)})]    
    public class TroopTable : StaticDataObjectTable<TroopDef>, IAssetBundleManifestGenerator
    {
        public DataID GetIDForHighestTierTroop(IList<DataID> troopIDs)
        {
            TroopDef highestTierTroop;
            // The first ID seeds the result, and an empty list throws here. If that ID is unknown,
            // the loop's first pass throws the explicit error for it.
            TryGet(troopIDs[0], out highestTierTroop);
            for (int i = 0; i < troopIDs.Count; i++)
            {
                TroopDef def;
                if (!TryGet(troopIDs[i], out def))
                {
                    throw new System.Exception("Error: Invalid Troop ID" + troopIDs[i]);
                }

                // The comparison is strictly greater, so ties keep the earliest: tiers 2, 3, 3
                // return the second ID.
                if (def.Tier > highestTierTroop.Tier)
                {
                    highestTierTroop = def;
                }
            }
            return highestTierTroop.DID;
        }

        public override void Verify(ErrorCollector ec)
        {
            HashSet<int> priorities = new HashSet<int>();
            foreach (TroopDef def in Objects.Values)
            {
                // HashSet.Add returns false for a priority already taken, giving one error per
                // repeat.
                if (!priorities.Add(def.HealingPriority))
                {
                    ec.Add(String.Format("Priority {0} is already assigned", def.HealingPriority));
                }
            }

            base.Verify(ec);
        }

        public override void PostProc(ErrorCollector ec)
        {
            // The first pass collects the highest value of each stat per class. The second pass
            // needs all the maxima, so the two loops must run in this order.
            Dictionary<CombatClass, MaxStat> maxStats = new Dictionary<CombatClass, MaxStat>();
            foreach (TroopDef def in Objects.Values)
            {
                MaxStat maxStat;
                if (!maxStats.TryGetValue(def.CombatClass, out maxStat))
                {
                    maxStat = new MaxStat();
                    maxStats.Add(def.CombatClass, maxStat);
                }

                if (def.Attack > maxStat.attack)
                {
                    maxStat.attack = def.Attack;
                }
                if (def.Defense > maxStat.defense)
                {
                    maxStat.defense = def.Defense;
                }
                if (def.Health > maxStat.health)
                {
                    maxStat.health = def.Health;
                }
            }

            foreach (TroopDef def in Objects.Values)
            {
                MaxStat maxStat;
                maxStats.TryGetValue(def.CombatClass, out maxStat);

                // Example: two troops of one class with health 50 and 200 get 0.25 and 1.0. If no
                // troop of a class has a stat above 0, that maximum stays 0 and the float division
                // yields NaN or infinity.
                def.HealthPercentage = def.Health / maxStat.health;
                def.AttackPercentage = def.Attack / maxStat.attack;
                def.DefensePercentage = def.Defense / maxStat.defense;
            }
        }

        public class MaxStat
        {
            /// <summary>
            /// Running maxima start at 0, so only positive stats raise them.
            /// </summary>
            public float health = 0;
            public float attack = 0;
            public float defense = 0;
        }
    }
}
