using System.Collections.Generic;
using GameShared;
using Newtonsoft.Json;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// One near-deco-type constraint: how strongly objects are pulled to within DesiredDistance of
    /// the closest object of the listed deco types, and how far to search for it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NearDecoConstraintSettings : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField(regexPattern: @"{{Deco Type\d*}}")]
        public HashSet<DataID> DecoTypes { get; private set; }

        [JsonProperty]
        [WorksheetField("Strength Multiplier")]
        public float StrengthMultiplier { get; private set; }

        [JsonProperty]
        [WorksheetField("Desired Distance")]
        public float DesiredDistance { get; private set; }

        [JsonProperty]
        [WorksheetField("Search Radius Multiplier")]
        public float SearchRadiusMultiplier { get; private set; }

        public override string MainSheet
        {
            get { return "NearDecoConstraints"; }
        }
    }
}
