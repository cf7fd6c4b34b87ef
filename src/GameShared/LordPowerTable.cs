/*
 * Power table whose PowerProperty is the reserved LordPowerProperty ID.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptOut)]
    public class LordPowerTable : PowerTable
    {
        public override DataID PowerProperty => ReservedDataID.LordPowerProperty;
    }
}
