/*
 * Builds an INoise from a NoiseType and a set of optional parameters. The multi-octave types need
 * frequency, octave count, lacunarity and persistence; the simple Perlin and Simplex types need
 * only frequency; white noise needs none. A required value left null throws ArgumentNullException
 * naming that parameter, and an unhandled type throws NotImplementedException.
 */
using System;

namespace GameShared.MapGeneration
{
    public class NoiseFactory
    {
        /// <summary>
        /// Nullable fields let callers set only the parameters their noise type uses; a default
        /// Inputs has all four unset.
        /// </summary>
        public struct Inputs
        {
            public float? frequency;
            public int? numOctaves;
            public float? lacunarity;
            public float? persistence;
        }

        public static INoise ConstructNoise(NoiseType type, Inputs inputs)
        {
            switch (type)
            {
                case NoiseType.MultiOctavePerlinNoise:
                    // The type argument selects the per-octave generator. MultiOctaveNoise creates
                    // each one with its parameterless constructor and then sets its Frequency.
                    return ConstructMultiOctaveNoise<PerlinNoise>(inputs);
                case NoiseType.MultiOctaveSimplexNoise:
                    return ConstructMultiOctaveNoise<SimplexNoise>(inputs);
                case NoiseType.SimplePerlinNoise:
                    if (!inputs.frequency.HasValue)
                        throw new ArgumentNullException("frequency", "Number of octaves must be set for multi-octave noise.");
                    return new PerlinNoise(inputs.frequency.Value);
                case NoiseType.SimpleSimplexNoise:
                    if (!inputs.frequency.HasValue)
                        throw new ArgumentNullException("frequency", "Number of octaves must be set for multi-octave noise.");
                    return new SimplexNoise(inputs.frequency.Value);
                case NoiseType.WhiteNoise:
                    return new WhiteNoise();
                default:
                    throw new NotImplementedException();
            }
        }

        private static INoise ConstructMultiOctaveNoise<T>(Inputs inputs) where T : IPeriodicNoise, new()
        {
            if (!inputs.frequency.HasValue)
                throw new ArgumentNullException("frequency", "Number of octaves must be set for multi-octave noise.");
            if (!inputs.numOctaves.HasValue)
                throw new ArgumentNullException("numOctaves", "Number of octaves must be set for multi-octave noise.");
            if (!inputs.lacunarity.HasValue)
                throw new ArgumentNullException("lacunarity", "Lacunarity must be set for multi-octave noise.");
            if (!inputs.persistence.HasValue)
                throw new ArgumentNullException("persistence", "Persistence must be set for multi-octave noise.");

            // The constructor takes the octave count before the frequency, which differs from the
            // order of the fields in Inputs.
            return new MultiOctaveNoise<T>(inputs.numOctaves.Value, inputs.frequency.Value, inputs.lacunarity.Value, inputs.persistence.Value);
        }
    }
}
