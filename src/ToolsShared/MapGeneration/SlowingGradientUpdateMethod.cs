using GameShared.Map;
using GameShared.MapGeneration;
using System;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Repositions an object using the gradient method with a step size that decays each pass.
    /// </summary>
    public class SlowingGradientUpdateMethod : IGradientUpdateMethod
    {
        #region IGradientUpdateMethod

        /// <summary>
        /// Steps against the gradient, and the step shrinks geometrically with the pass number:
        /// with multiplier 2 and decay 0.5, pass 0 scales by 2, pass 2 by 0.5.
        /// </summary>
        public MapCoord GetPositionUpdateVector(DecoGenerationInputs inputs, IMapObject forObject, MapCoord gradient, int passNum)
        {
            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);
            float maxDist = settings.BaseSlowingGradientMultiplier * (float)Math.Pow(settings.SlowingGradientDecayRate, passNum);

            return new MapCoord(-gradient.x * maxDist, -gradient.y * maxDist);
        }

        #endregion
    }
}
