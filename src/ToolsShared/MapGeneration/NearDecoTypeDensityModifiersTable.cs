using GameShared;
using Newtonsoft.Json;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// The near-deco-type density modifiers; map generation adds one modifier per row.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NearDecoTypeDensityModifiersTable : StaticDataObjectTable<NearDecoTypeDensityModifierSettings>
    {
    }
}
