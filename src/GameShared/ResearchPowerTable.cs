/*
 * Power table that tags every imported entry with the reserved research power property.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ResearchPowerTable : PowerTable
    {
        public override DataID PowerProperty
        {
            get { return ReservedDataID.ResearchPowerProperty; }
        }
    }
}
