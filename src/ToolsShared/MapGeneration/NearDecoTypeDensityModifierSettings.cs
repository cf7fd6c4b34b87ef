using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// One near-deco-type density modifier: density runs from MinDensityMultiplier to
    /// MaxDensityMultiplier with the distance to the closest object of the listed deco types.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NearDecoTypeDensityModifierSettings : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField(regexPattern: @"{{Deco Type\d*}}")]
        public HashSet<DataID> DecoTypes { get; private set; }

        [JsonProperty]
        [WorksheetField("Desired Distance")]
        public float DesiredDistance { get; private set; }

        [JsonProperty]
        [WorksheetField("Min Density Multiplier")]
        public float MinDensityMultiplier { get; private set; }

        [JsonProperty]
        [WorksheetField("Max Density Multiplier")]
        public float MaxDensityMultiplier { get; private set; }

        [JsonProperty]
        [WorksheetField("Falloff Distance")]
        public float FalloffDistance { get; private set; }

        public override string MainSheet
        {
            get { return "NearDecoTypeDensityModifiers"; }
        }
    }
}
