/*
 * Power table that tags every imported entry with the reserved troop power property.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TroopPowerTable : PowerTable
    {
        public override DataID PowerProperty
        {
            get { return ReservedDataID.TroopPowerProperty; }
        }
    }
}
