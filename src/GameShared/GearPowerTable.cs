/*
 * Power table that tags each imported entry with the reserved gear power property.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GearPowerTable : PowerTable
    {
        public override DataID PowerProperty
        {
            get { return ReservedDataID.GearPowerProperty; }
        }
    }
}
