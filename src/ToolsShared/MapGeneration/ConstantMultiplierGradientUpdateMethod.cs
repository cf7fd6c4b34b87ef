/*
 * Turns a cost gradient into a position step by scaling it by a fixed multiplier from the deco
 * layer settings.
 */
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class ConstantMultiplierGradientUpdateMethod : IGradientUpdateMethod
    {
        public MapCoord GetPositionUpdateVector(DecoGenerationInputs inputs, IMapObject forObject, MapCoord gradient, int passNum)
        {
            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);
            // Negated so objects move against the gradient; e.g. gradient (2, -1) with multiplier
            // 0.5 gives step (-1, 0.5).
            return new MapCoord(-gradient.x * settings.ConstantGradientMultiplier,
                       -gradient.y * settings.ConstantGradientMultiplier);
        }
    }
}
