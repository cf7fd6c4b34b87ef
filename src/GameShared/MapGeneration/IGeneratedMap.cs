/*
 * A layered map that can also write out its static data.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public interface IGeneratedMap : ILayeredMap
    {
        void WriteStaticData();
    }
}
