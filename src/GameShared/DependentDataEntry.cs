/*
 * Pairs a name with a set of data targets; both constructors create the set, so Targets starts
 * non-null and duplicate targets collapse.
 */
using Turbine;
using System.Collections.Generic;
using Turbine.Logging;

namespace GameShared
{
    public class DependentDataEntry
    {
        public string Name = string.Empty;
        public HashSet<DataTarget> Targets;

        public DependentDataEntry()
        {
            Targets = new HashSet<DataTarget>();
        }

        public DependentDataEntry(string name, params DataTarget[] targets)
        {
            Name = name;
            Targets = new HashSet<DataTarget>(targets);
        }
    }
}
