/*
 * Serializable table of EquipmentSlot static data objects, adding nothing to its base.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EquipmentSlotTable : StaticDataObjectTable<EquipmentSlot>
    {
	}
}
