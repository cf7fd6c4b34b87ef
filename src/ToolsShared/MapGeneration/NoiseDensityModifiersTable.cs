using GameShared;
using Newtonsoft.Json;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// The noise density modifiers; map generation adds one modifier per row.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NoiseDensityModifiersTable : StaticDataObjectTable<NoiseDensityModifierSettings>
    {
    }
}
