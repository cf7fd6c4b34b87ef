using System;

namespace GameShared.MapGeneration
{
    /// <summary>
    /// The shuffled lattice table shared by the gradient noises: 0-255 in an order set by the
    /// seed, repeated once so lookups of index + 1 need no wrap.
    /// </summary>
    internal static class NoisePermutation
    {
        public static int[] Create(int seed)
        {
            var random = new Random(seed);
            var table = new int[512];
            for (int i = 0; i < 256; ++i)
            {
                table[i] = i;
            }
            for (int i = 255; i > 0; --i)
            {
                int j = random.Next(i + 1);
                int swap = table[i];
                table[i] = table[j];
                table[j] = swap;
            }
            for (int i = 0; i < 256; ++i)
            {
                table[i + 256] = table[i];
            }
            return table;
        }
    }
}
