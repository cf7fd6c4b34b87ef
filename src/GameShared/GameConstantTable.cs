/*
 * Serializable table of GameConstant objects, with no behaviour beyond its base.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GameConstantTable : StaticDataObjectTable<GameConstant>
    {
	}
}
