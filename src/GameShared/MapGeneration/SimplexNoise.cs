/*
 * Samples two-dimensional simplex noise. The point is skewed onto a square grid to find its cell,
 * and the cell is split along its diagonal into two triangles. Each of the three corners of the
 * point's triangle adds a gradient term that drops to zero beyond a fixed radius. The sum is
 * scaled, clamped into 0 to 1 and multiplied by the amplitude.
 */
using System;
using GameShared.Map;

namespace GameShared.MapGeneration
{
    /// <summary>
    /// Two-dimensional simplex noise. The lattice is shuffled by the seed, and a sample lies
    /// between 0 and the amplitude.
    /// </summary>
    public class SimplexNoise : IPeriodicNoise
    {
        /// <summary>
        /// F2 = (sqrt(3) - 1) / 2 skews a point onto the square grid; G2 = (3 - sqrt(3)) / 6
        /// unskews a cell corner back into input space.
        /// </summary>
        private static readonly float F2 = 0.5f * ((float)Math.Sqrt(3.0) - 1f);
        private static readonly float G2 = (3f - (float)Math.Sqrt(3.0)) / 6f;

        private static readonly int[][] GRADIENTS =
        {
            new[] { 1, 1 }, new[] { -1, 1 }, new[] { 1, -1 }, new[] { -1, -1 },
            new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 },
        };

        private int[] m_permutation;
        private float m_frequency = 1f;

        public float Frequency
        {
            set { m_frequency = value; }
        }

        public SimplexNoise()
        {
            SetSeed(0);
        }

        public SimplexNoise(float frequency) : this()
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

            // Skew the input space to find which simplex cell the point is in.
            float s = (x + y) * F2;
            int i = (int)Math.Floor(x + s);
            int j = (int)Math.Floor(y + s);
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);

            // x0 > y0 puts the point below the cell's diagonal, so the middle corner is one step
            // in x; otherwise it is one step in y. For example, x0 = 0.6 and y0 = 0.2 give i1 = 1
            // and j1 = 0.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = x0 > y0 ? 0 : 1;

            float x1 = x0 - i1 + G2;
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1f + 2f * G2;
            float y2 = y0 - 1f + 2f * G2;

            int ii = i & 255;
            int jj = j & 255;
            int[] p = m_permutation;
            // & 7 selects one of the eight GRADIENTS entries; the largest index, ii + 1 + p[jj +
            // 1], is at most 256 + 255 = 511, inside the doubled table.
            int gi0 = p[ii + p[jj]] & 7;
            int gi1 = p[ii + i1 + p[jj + j1]] & 7;
            int gi2 = p[ii + 1 + p[jj + 1]] & 7;

            float n = Corner(gi0, x0, y0) + Corner(gi1, x1, y1) + Corner(gi2, x2, y2);
            // 70 scales the sum into about -1 to 1; it is then moved into 0 to 1 before scaling.
            float value = 70f * n;
            float normalized = Math.Max(0f, Math.Min(1f, (value + 1f) * 0.5f));
            return normalized * i_amplitude;
        }

        private static float Corner(int gradientIndex, float x, float y)
        {
            // A corner contributes nothing once its squared distance exceeds 0.5; otherwise it
            // adds (0.5 - d^2)^4 times the gradient dotted with the offset.
            float t = 0.5f - x * x - y * y;
            if (t < 0f)
            {
                return 0f;
            }
            t *= t;
            int[] g = GRADIENTS[gradientIndex];
            return t * t * (g[0] * x + g[1] * y);
        }
    }
}
