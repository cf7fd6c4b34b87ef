/*
 * Power table that tags each imported entry with the reserved trap power property.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TrapPowerTable : PowerTable
    {
        public override DataID PowerProperty
        {
            get { return ReservedDataID.TrapPowerProperty; }
        }
    }
}
