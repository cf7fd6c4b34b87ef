/*
 * Bundles what one deco generation pass needs: a deco type, an area, the shared map inputs, the
 * output layer and a random source. The copy constructor shares every reference except the random
 * source.
 */
using System;
using GameShared.Map;


namespace GameShared.MapGeneration
{
    public class DecoGenerationInputs
    {
        public DataID DecoType { get; set; }
        public MapRect Extents { get; set; }
        public IMapGenerationInputs MapGenInputs { get; set; }
        public GeneratedDecoLayer DecoLayer { get; set; }
        public Random RandomGenerator { get; set; }

        public DecoGenerationInputs() { }

        public DecoGenerationInputs(DecoGenerationInputs other)
        {
            DecoType = other.DecoType;
            Extents = other.Extents;
            MapGenInputs = other.MapGenInputs;
            DecoLayer = other.DecoLayer;
            if (other.RandomGenerator != null)
            {
                // Next() advances the source generator, so successive copies get different seeds.
                // A null source leaves the copy's generator null.
                RandomGenerator = new Random(other.RandomGenerator.Next());
            }
        }
    }
}
