/*
 * Gives a float density multiplier for a tile coordinate, with a separate Init taking the same
 * inputs.
 */
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public interface IDensityModifier
    {
        void Init(DecoGenerationInputs inputs);
        float ComputeDensityMultiplierAt(DecoGenerationInputs inputs, MapCoord tileCoord);
    }
}
