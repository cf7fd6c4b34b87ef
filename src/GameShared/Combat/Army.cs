/*
 * Tracks how many units of each type an army holds, keyed by unit DataID, and works out losses by
 * comparing two armies. Callers read and write counts through the indexer. CalculateCasualties
 * copies the pre-combat army and subtracts the post-combat counts entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Turbine;

namespace GameShared.Combat
{
    public class Army
    {
        /// <summary>
        /// Maps unit type to count. A zero count stays as an entry until Remove is called, so
        /// key-based methods still find it.
        /// </summary>
        IDictionary<DataID, int> m_units;

        public Army()
        {
            m_units = new Dictionary<DataID, int>();
        }

        /// <summary>
        /// Copies the entries, so later changes to one army's counts do not show in the other.
        /// </summary>
        public Army(Army other)
        {
            m_units = new Dictionary<DataID, int>(other.m_units);
        }

        public ICollection<DataID> GetUnitIDs()
        {
            return m_units.Keys;
        }


        public int this[DataID unitID]
        {
            // Throws KeyNotFoundException for an ID that is not in the army, so use TryGetValue
            // when the ID may be absent. The setter adds a new entry or overwrites an existing
            // one.
            get { return m_units[unitID]; }
            set { m_units[unitID] = value; }
        }

        public void Clear()
        {
            m_units.Clear();
        }

        public bool TryGetValue(DataID unitID, out int unitCount)
        {
            return m_units.TryGetValue(unitID, out unitCount);
        }

        /// <summary>
        /// Gets the list of unit IDs whose unit counts are greater than zero.
        /// </summary>
        public List<DataID> GetListOfTroopIDsWithUnitsRemaining()
        {
            return m_units.Where( x => x.Value > 0).Select( x => x.Key).ToList();
        }

        public bool Remove(DataID unitID)
        {
            return m_units.Remove(unitID);
        }

        /// <summary>
        /// Compares two armies (and assumes the beforeCombat army is the bigger of the two) and returns a calculated
        /// army of the units lost in battle.
        /// </summary>
        static public Army CalculateCasualties(Army beforeCombat, Army afterCombat)
        {
            // Starting from a copy keeps every pre-combat ID in the result, and IDs present only
            // after combat are ignored. For example, 10 archers before and 7 after gives 3. If the
            // after count is larger, the entry goes negative.
            Army retVal = new Army(beforeCombat);

            foreach (KeyValuePair<DataID, int> pair in beforeCombat.m_units)
            {
                int count;
                if (!afterCombat.m_units.TryGetValue(pair.Key, out count))
                {
                    throw new Exception("Error: the post-combat army is missing a unit ID found in the pre-combat army:" + pair.Key.Name);
                }
                retVal[pair.Key] = retVal[pair.Key] - count;
            }

            return retVal;
        }

        public override string ToString()
        {
            int totalSize = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("{\n");
            foreach (KeyValuePair<DataID, int> pair in m_units)
            {
                sb.Append("  " + pair.Key.Name + ": " + pair.Value + "\n");
                // The total sums every entry, so zero counts add nothing and negative counts lower
                // it.
                totalSize += pair.Value;
            }
            sb.Append("}\n");
            sb.Append("Total size: " + totalSize + " units.\n");
            return sb.ToString();
        }
    }
}
