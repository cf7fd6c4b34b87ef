/*
 * Serializable table of FTUEStage objects, with no behaviour beyond its base.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FTUEStageTable : StaticDataObjectTable<FTUEStage>
    {
    }
}
