/*
 * Keyed table of Property rows, read by PropertyModderEntry.PropertyInstance.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
	public class PropertyTable : StaticDataObjectTable<Property>
	{
	}
}
