using GameShared.Map;

namespace GameShared.MapGeneration
{
    /// <summary>
    /// Uncorrelated noise: each position gets its own value from a hash of the position and the
    /// seed, so the same seed gives the same value at the same position. A sample lies between 0
    /// and the amplitude.
    /// </summary>
    public class WhiteNoise : INoise
    {
        private int m_seed;

        public void SetSeed(int i_seed)
        {
            m_seed = i_seed;
        }

        public float GetNoise(MapCoord i_position, float i_amplitude)
        {
            unchecked
            {
                uint hash = (uint)m_seed * 0x9E3779B1u;
                hash ^= (uint)i_position.x.GetHashCode() * 0x85EBCA77u;
                hash = (hash << 13) | (hash >> 19);
                hash ^= (uint)i_position.y.GetHashCode() * 0xC2B2AE3Du;
                hash ^= hash >> 16;
                hash *= 0x85EBCA6Bu;
                hash ^= hash >> 13;
                hash *= 0xC2B2AE35u;
                hash ^= hash >> 16;
                return (hash / (float)uint.MaxValue) * i_amplitude;
            }
        }
    }
}
