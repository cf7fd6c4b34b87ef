/*
 * Sums several generators of one periodic noise type into fractal noise, with each octave at a
 * higher frequency and a lower amplitude than the one before. The generators are built once in the
 * constructor. SetSeed passes the same seed to all of them. GetNoise divides the weighted sum by
 * the total weight and rescales the result to the requested amplitude.
 */
using System.Collections.Generic;
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public class MultiOctaveNoise<T> : INoise where T : IPeriodicNoise, new()
    {
        private IList<IPeriodicNoise> m_internalNoiseGenerators;

        /// <summary>
        /// Defaults for the parameterless constructor: five octaves, with each octave doubling the
        /// frequency and halving the amplitude.
        /// </summary>
        private int m_numOctaves = 5;
        private float m_lacunarity = 2f;
        private float m_persistence = 0.5f;
        private float m_initialFrequency = 1f;
        
        public MultiOctaveNoise()
        {
            CreateGenerators();
        }

        public MultiOctaveNoise(int numOctaves, float initialFrequency, float lacunarity, float persistence)
        {
            m_numOctaves = numOctaves;
            m_initialFrequency = initialFrequency;
            m_lacunarity = lacunarity;
            m_persistence = persistence;
            CreateGenerators();
        }

        public void SetSeed(int i_seed)
        {
            SeedGenerators(i_seed);
        }

        private void CreateGenerators()
        {
            m_internalNoiseGenerators = new IPeriodicNoise[m_numOctaves];

            var currentFrequency = m_initialFrequency;
            for (int i = 0; i < m_internalNoiseGenerators.Count; i++)
            {
                m_internalNoiseGenerators[i] = new T();
                m_internalNoiseGenerators[i].Frequency = currentFrequency;
                // With the defaults, the octave frequencies are 1, 2, 4, 8 and 16.
                currentFrequency *= m_lacunarity;
            }
        }

        private void SeedGenerators(int i_seed)
        {
            for (int i = 0; i < m_internalNoiseGenerators.Count; i++)
            {
                m_internalNoiseGenerators[i].SetSeed(i_seed);
            }
        }
                
        public float GetNoise(MapCoord i_position, float i_amplitude)
        {
            var combNoise = 0f;
            var amplitude = i_amplitude;
            var originalAmplitude = 0f;
            for (int i = 0; i < m_internalNoiseGenerators.Count; i++)
            {
                originalAmplitude += amplitude;
                combNoise += m_internalNoiseGenerators[i].GetNoise(i_position, amplitude);
                amplitude *= m_persistence;
            }
            // Example: amplitude 1 and persistence 0.5 over five octaves weight the outputs 1,
            // 0.5, 0.25, 0.125 and 0.0625, which sum to 1.9375. Dividing by that total before
            // multiplying by the amplitude keeps the result on the same scale as a single octave.
            return i_amplitude * (combNoise / originalAmplitude);
        }
    }
}
