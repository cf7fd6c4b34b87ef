using GameShared;
using Newtonsoft.Json;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// The near-deco-type constraints; map generation adds one constraint per row.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NearDecoConstraintSettingsTable : StaticDataObjectTable<NearDecoConstraintSettings>
    {
    }
}
