/*
 * Varies deco density with a seeded noise field whose type, parameters, edginess and min/max range
 * come from a static settings table keyed by this modifier's ID. Init must run first: it builds
 * the noise and seeds it from the inputs' random generator, so the field depends on that
 * generator's state at the time of the call.
 */
using GameShared.Map;
using GameShared;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class NoiseDensityModifier : IDensityModifier
    {
        private INoise m_noise;
        private DataID m_id;

        public NoiseDensityModifier(DataID id)
        {
            m_id = id;
        }

        public void Init(DecoGenerationInputs inputs)
        {
            m_noise = ConstructNoise();
            m_noise.SetSeed(inputs.RandomGenerator.Next());
        }

        public float ComputeDensityMultiplierAt(DecoGenerationInputs inputs, MapCoord tileCoord)
        {
            float edginess = GetNoiseEdginess();
            float noise = m_noise.GetNoise(tileCoord, edginess);

            // The noise is shifted down by (edginess - 1) / 2 before it is used as the Lerp
            // factor. Edginess 1 leaves it unchanged, and edginess 3 subtracts 1.
            float bias = noise - ((edginess-1) / 2.0f);

            return MapGenerationUtils.Lerp(GetMinModifier(), GetMaxModifier(), bias);
        }

        /// <summary>
        /// Builds a new noise object on each call from the current settings row.
        /// </summary>
        public INoise ConstructNoise()
        {
            return NoiseFactory.ConstructNoise(GetNoiseType(), GetNoiseParams());
        }

        private NoiseDensityModifierSettings GetSettings()
        {
            var tbl = StaticDataProvider.Get<NoiseDensityModifiersTable>();
            return tbl.Get(m_id);
        }

        private float GetMinModifier()
        {
            return GetSettings().MinModifier;
        }

        private float GetMaxModifier()
        {
            return GetSettings().MaxModifier;
        }

        private float GetNoiseEdginess()
        {
            return GetSettings().Edginess;
        }

        private NoiseType GetNoiseType()
        {
            return GetSettings().TypeOfNoise;
        }

        private NoiseFactory.Inputs GetNoiseParams()
        {
            return GetSettings().NoiseInputs;
        }
    }
}
