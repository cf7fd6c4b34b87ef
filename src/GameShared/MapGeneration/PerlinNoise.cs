/*
 * Samples smooth two-dimensional gradient noise. The position is scaled by the frequency, and the
 * four lattice corners around it are hashed through the seeded permutation table. Each corner's
 * gradient is dotted with the offset from that corner to the point, and the four results are
 * blended with a fade curve. The result is clamped into 0 to 1 and multiplied by the amplitude.
 */
using System;
using GameShared.Map;

namespace GameShared.MapGeneration
{
    /// <summary>
    /// Two-dimensional gradient (Perlin) noise. The lattice is shuffled by the seed, and a sample
    /// lies between 0 and the amplitude.
    /// </summary>
    public class PerlinNoise : IPeriodicNoise
    {
        private int[] m_permutation;
        private float m_frequency = 1f;

        public float Frequency
        {
            set { m_frequency = value; }
        }

        public PerlinNoise()
        {
            // Seed 0 builds a usable table, so sampling works before SetSeed is ever called.
            SetSeed(0);
        }

        public PerlinNoise(float frequency) : this()
        {
            m_frequency = frequency;
        }

        public void SetSeed(int i_seed)
        {
            m_permutation = NoisePermutation.Create(i_seed);
        }

        public float GetNoise(MapCoord i_position, float i_amplitude)
        {
            float x = i_position.x * m_frequency;
            float y = i_position.y * m_frequency;

            int x0 = (int)Math.Floor(x);
            int y0 = (int)Math.Floor(y);
            float fx = x - x0;
            float fy = y - y0;
            // Floor rather than a cast puts negative coordinates in the cell below: x = -0.25
            // gives x0 = -1 and fx = 0.75, and -1 & 255 = 255, so the lattice repeats every 256
            // units.
            int xi = x0 & 255;
            int yi = y0 & 255;

            int[] p = m_permutation;
            // The nested lookups stay inside the 512-entry table: p[xi + 1] reaches index 256 at
            // most, and p[...] + yi + 1 reaches at most 255 + 255 + 1 = 511.
            int aa = p[p[xi] + yi];
            int ab = p[p[xi] + yi + 1];
            int ba = p[p[xi + 1] + yi];
            int bb = p[p[xi + 1] + yi + 1];

            float u = Fade(fx);
            float v = Fade(fy);

            float bottom = Lerp(Gradient(aa, fx, fy), Gradient(ba, fx - 1f, fy), u);
            float top = Lerp(Gradient(ab, fx, fy - 1f), Gradient(bb, fx - 1f, fy - 1f), u);
            // The raw value lies within about -1 to 1; it is moved into 0 to 1 before scaling.
            float value = Lerp(bottom, top, v);
            float normalized = Math.Max(0f, Math.Min(1f, (value + 1f) * 0.5f));
            return normalized * i_amplitude;
        }

        private static float Fade(float t)
        {
            // This is 6t^5 - 15t^4 + 10t^3, which is 0 at t = 0 and 1 at t = 1, with zero slope at
            // both ends, so neighbouring cells join smoothly.
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float Lerp(float a, float b, float t)
        {
            return a + t * (b - a);
        }

        private static float Gradient(int hash, float x, float y)
        {
            // Eight gradient directions: the four axes and the four diagonals.
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
    }
}
