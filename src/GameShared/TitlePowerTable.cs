/*
 * Power table that tags every imported entry with the reserved title power property.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TitlePowerTable : PowerTable
    {
        public override DataID PowerProperty
        {
            get { return ReservedDataID.TitlePowerProperty; }
        }
    }
}
