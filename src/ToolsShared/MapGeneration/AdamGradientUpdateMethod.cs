using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    // Adam Gradient update method
    // An adaptive learning rate optimization algorithm. See https://arxiv.org/pdf/1412.6980.pdf for citation
    public class AdamGradientUpdateMethod : IGradientUpdateMethod
    {
        // dividing by (sqrt of v_t hat) could wind up having divide by 0 issues, so we add a tiny epsilon out front.
        // this is mentioned in the paper
        private const float EPSILON = 1e-7f;

        // per paper
        private Dictionary<IMapObject, MapCoord> m_gradientMomentum = new Dictionary<IMapObject, MapCoord>();

        // per paper
        private Dictionary<IMapObject, MapCoord> m_squaredGradientMomentum = new Dictionary<IMapObject, MapCoord>();

        /// <summary>
        /// The moment state is kept per object, so one instance must be used for a single
        /// optimization run. passNum must be 1 or more, otherwise the bias-correction divisors
        /// become 1 - beta^0 = 0.
        /// </summary>
        public MapCoord GetPositionUpdateVector(DecoGenerationInputs inputs, IMapObject forObject, MapCoord gradient, int passNum)
        {
            IDecoLayerMapGenSettings settings = DecoGenUtils.GetSettings(inputs);
            MapCoord gradientMomentum;
            // An object seen for the first time gets zero moments, because TryGetValue leaves the
            // default MapCoord.
            m_gradientMomentum.TryGetValue(forObject, out gradientMomentum);
            MapCoord squaredGradientMomentum;
            m_squaredGradientMomentum.TryGetValue(forObject, out squaredGradientMomentum);

            // https://arxiv.org/pdf/1412.6980.pdf page 2

            // N.B. these comments map to the equations in the paper
            // mt = beta_1 m_t-1 + (1 - beta_1) gTt
            float decayedGradientMomentumX = gradientMomentum.x * settings.AdamGradientDecayRate;
            float decayedGradientMomentumY = gradientMomentum.y * settings.AdamGradientDecayRate;
            float newGradientMomentumX = (1 - settings.AdamGradientDecayRate) * gradient.x;
            float newGradientMomentumY = (1 - settings.AdamGradientDecayRate) * gradient.y;
            m_gradientMomentum[forObject] = new MapCoord(decayedGradientMomentumX + newGradientMomentumX,
                decayedGradientMomentumY + newGradientMomentumY);

            // vt = beta_2 v_t-1 + (1 - beta_2) (gT_t * (hadamard product) gT_t)
            float decayedSqGradientMomentumX = squaredGradientMomentum.x * settings.AdamSquaredGradientDecayRate;
            float decayedSqGradientMomentumY = squaredGradientMomentum.y * settings.AdamSquaredGradientDecayRate;
            float newSqGradientMomentumX = (1 - settings.AdamSquaredGradientDecayRate) * gradient.x * gradient.x;
            float newSqGradientMomentumY = (1 - settings.AdamSquaredGradientDecayRate) * gradient.y * gradient.y;
            m_squaredGradientMomentum[forObject] = new MapCoord(decayedSqGradientMomentumX + newSqGradientMomentumX,
                decayedSqGradientMomentumY + newSqGradientMomentumY);

            // m_hat_t = m_t / (1 - beta1^t)
            float biasCorrectedGradientMomentumX = m_gradientMomentum[forObject].x / (1 - (float)Math.Pow(settings.AdamGradientDecayRate, passNum));
            float biasCorrectedGradientMomentumY = m_gradientMomentum[forObject].y / (1 - (float)Math.Pow(settings.AdamGradientDecayRate, passNum));

            // v_hat_t = v_t / (1 - beta2^t)
            float biasCorrectedSqGradientMomentumX = m_squaredGradientMomentum[forObject].x / (1 - (float)Math.Pow(settings.AdamSquaredGradientDecayRate, passNum));
            float biasCorrectedSqGradientMomentumY = m_squaredGradientMomentum[forObject].y / (1 - (float)Math.Pow(settings.AdamSquaredGradientDecayRate, passNum));

            // m_hat_t * some constant, multiplying by -1 because our gradients are all the positive version, we're minimizing
            float gradientPart1X = -biasCorrectedGradientMomentumX * settings.AdamBaseGradientMultiplier;
            float gradientPart1Y = -biasCorrectedGradientMomentumY * settings.AdamBaseGradientMultiplier;

            // sqrt ( v_hat_t ) + epsilon - again, we're minimizing
            float gradientPart2X = (float)Math.Sqrt(biasCorrectedSqGradientMomentumX) + EPSILON;
            float gradientPart2Y = (float)Math.Sqrt(biasCorrectedSqGradientMomentumY) + EPSILON;

            // (M_hat_t * constant) / ( sqrt (v_hat_t ) + epsilon)
            return new MapCoord(gradientPart1X / gradientPart2X, gradientPart1Y / gradientPart2Y);
        }
    }
}
