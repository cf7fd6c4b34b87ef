using System.Collections.Generic;
using GameShared.MapGeneration;
using UnityEngine;

namespace GameClient.MapGeneration
{
    /// <summary>
    /// Class that reads in biome data from textures, and packs it into the IBiomeMapStructure.
    /// </summary>
    public class TextureBiomeMapReader
    {
        #region Private Fields
        private IList<KeyValuePair<Color, Biome>> _colorsToBiomes;
        #endregion

        #region Constructors
        public TextureBiomeMapReader(IList<KeyValuePair<Color, Biome>> colorsToBiomes)
        {
            _colorsToBiomes = colorsToBiomes;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes a biome texture and returns a biome map for it: each pixel's biome is the one whose
        /// color is nearest.
        /// </summary>
        /// <param name="i_texture">The biome texture</param>
        /// <returns>The biome map</returns>
        public IBiomeMap MakeBiomeMapFromTexture(Texture2D i_texture)
        {
            Color[] pixels = i_texture.GetPixels();
            Biome[] biomes = new Biome[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                biomes[i] = GetBestBiomeMatch(pixels[i]);
            }
            return new ToolsShared.MapGeneration.DenseArrayBiomeMap(i_texture.width, i_texture.height, biomes);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the biome whose color is nearest by squared RGBA distance. Ties keep the earlier
        /// entry, and an empty list returns default(Biome).
        /// </summary>
        private Biome GetBestBiomeMatch(Color i_color)
        {
            double bestError = double.MaxValue;
            Biome bestMatch = default(Biome);
            for (int colorBiomePairIndex = 0; colorBiomePairIndex < _colorsToBiomes.Count; colorBiomePairIndex++)
            {
                double colorError = GetSqrColorError(i_color, _colorsToBiomes[colorBiomePairIndex].Key);
                if (colorError < bestError)
                {
                    bestMatch = _colorsToBiomes[colorBiomePairIndex].Value;
                    bestError = colorError;
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Example: (1,0,0,1) against (0,0,0,1) gives 1. Squaring avoids a square root and does not
        /// change the ordering.
        /// </summary>
        private static double GetSqrColorError(Color i_lhs, Color i_rhs)
        {
            double rDelta = i_lhs.r - i_rhs.r;
            double gDelta = i_lhs.g - i_rhs.g;
            double bDelta = i_lhs.b - i_rhs.b;
            double aDelta = i_lhs.a - i_rhs.a;

            return rDelta * rDelta + gDelta * gDelta + bDelta * bDelta + aDelta * aDelta;
        }
        #endregion
    }
}
