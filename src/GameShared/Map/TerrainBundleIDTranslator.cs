/*
 * Translates every DataID to the same bundle name, terrain_chunks.
 */
using Turbine;

namespace GameShared.Map
{
    public class TerrainBundleIDTranslator : IStringIDTranslator<DataID>
    {
        public string Translate(DataID id)
        {
            return "terrain_chunks";
        }
    }
}
