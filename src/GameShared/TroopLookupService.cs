/*
 * Indexes every troop and trap from the static data tables by ID in one dictionary, then answers
 * lookups about a unit's combat class, tier and required building level. The dictionary is filled
 * once in the constructor and only read afterwards.
 */
using System.Collections.Generic;
using GameShared.Combat;

namespace GameShared
{
    /// <summary>
    /// This class gives you information about properties of a given troop or trap based on ID.
    /// </summary>
    [Turbine.ComponentModel.Service]
    public class TroopLookupService
    {
        public TroopLookupService()
        {
            TroopTable troopTable = StaticDataProvider.Get<TroopTable>();
            TrapTable trapTable = StaticDataProvider.Get<TrapTable>();
            CombatUnits = new Dictionary<DataID, ICombatUnit>();
            // Dictionary.Add throws on a repeated key, so an ID found in both tables, or twice in
            // one, makes construction fail.
            foreach (DataID id in troopTable.GetIDs())
            {
                CombatUnits.Add(id, troopTable.Get(id));
            }
            foreach (DataID id in trapTable.GetIDs()) 
            {
                CombatUnits.Add(id, trapTable.Get(id));
            }
        }

        public Dictionary<DataID, ICombatUnit> CombatUnits { get; private set; }

        /// <summary>
        /// Scans every unit; the result follows dictionary enumeration order and is empty when
        /// nothing matches.
        /// </summary>
        public IList<DataID> GetUnitIDsForCombatClass(CombatClass combatClass)
        {
            IList<DataID> combatClassIds = new List<DataID>();
            foreach (ICombatUnit unit in CombatUnits.Values)
            {
                if (unit.CombatClass == combatClass)
                {
                    combatClassIds.Add(unit.DID);
                }
            } 
            return combatClassIds;
        }

        /// <summary>
        /// An unknown ID throws KeyNotFoundException from the dictionary indexer, as in the other
        /// lookups.
        /// </summary>
        public int GetTierForUnitID(DataID unitID)
        {
            ICombatUnit unit = GetCombatUnitForID(unitID);
            return unit.Tier;
        }

        public int GetRequiredBuildingLevelForUnitID(DataID unitID)
        {
            ICombatUnit unit = GetCombatUnitForID(unitID);
            return unit.RequiredBuildingLevel;
        }

        /// <summary>
        /// Needs at least one ID; only a strictly higher tier replaces the choice, so ties keep the
        /// earliest, and tiers [2, 3, 3] return the second ID.
        /// </summary>
        public DataID GetIDForHighestTierTroop(IList<DataID> troopIDs)
        {
            ICombatUnit selected = CombatUnits[troopIDs[0]];
            for(int i = 0; i < troopIDs.Count; ++i)
            {
                ICombatUnit unit = CombatUnits[troopIDs[i]];
                if (unit.Tier > selected.Tier)
                {
                    selected = unit;
                }
            }

            return selected.DID;
        }

        public ICombatUnit GetCombatUnitForID(DataID unitID)
        {
            return CombatUnits[unitID];
        }
    }
}
