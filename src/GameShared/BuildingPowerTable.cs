/*
 * Power table whose entries are tagged with the reserved building power property during import.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BuildingPowerTable : PowerTable
    {
        public override DataID PowerProperty
        {
            get { return ReservedDataID.BuildingPowerProperty; }
        }
    }
}
