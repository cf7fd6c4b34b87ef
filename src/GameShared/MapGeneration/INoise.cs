/*
 * Seedable noise source sampled by position and amplitude; the periodic variant also takes a
 * write-only frequency.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public interface INoise
    {
        void SetSeed(int i_seed);

        float GetNoise(MapCoord i_position, float i_amplitude);
    }

    public interface IPeriodicNoise : INoise
    {
        float Frequency { set; }
    }
}
