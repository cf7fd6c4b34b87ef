/*
 * Holds one row of noise density settings, serialized to JSON only through the members marked
 * JsonProperty. The range, edginess and noise type are public, while the four optional noise
 * inputs are private nullables that reach callers only bundled into NoiseFactory.Inputs by
 * NoiseInputs.
 */
using GameShared;
using GameShared.MapGeneration;
using Newtonsoft.Json;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// One noise density modifier: the noise to build and how its samples map to density between
    /// MinModifier and MaxModifier. Noise inputs a noise type does not use may be left blank.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NoiseDensityModifierSettings : StaticDataObject
    {
        [JsonProperty]
        [WorksheetField("Min Modifier")]
        public float MinModifier { get; private set; }

        [JsonProperty]
        [WorksheetField("Max Modifier")]
        public float MaxModifier { get; private set; }

        [JsonProperty]
        [WorksheetField]
        public float Edginess { get; private set; }

        [JsonProperty]
        [WorksheetField("Noise Type")]
        public NoiseType TypeOfNoise { get; private set; }

        /// <summary>
        /// Nullable and not required, so a blank cell leaves null here rather than zero; the same
        /// holds for the three inputs below.
        /// </summary>
        [JsonProperty]
        [WorksheetField(isRequired: false)]
        private float? Frequency { get; set; }

        [JsonProperty]
        [WorksheetField(isRequired: false)]
        private int? Octaves { get; set; }

        [JsonProperty]
        [WorksheetField(isRequired: false)]
        private float? Lacunarity { get; set; }

        [JsonProperty]
        [WorksheetField(isRequired: false)]
        private float? Persistence { get; set; }

        public NoiseFactory.Inputs NoiseInputs
        {
            get
            {
                // Each read builds a new Inputs from the current values, so callers never share
                // one instance and null inputs pass through unchanged.
                return new NoiseFactory.Inputs
                {
                    frequency = Frequency,
                    numOctaves = Octaves,
                    lacunarity = Lacunarity,
                    persistence = Persistence,
                };
            }
        }

        public override string MainSheet
        {
            get { return "NoiseDensityModifiers"; }
        }
    }
}
