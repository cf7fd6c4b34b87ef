/*
 * A map layer contract that adds a call to write its static data.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public interface IGeneratedMapLayer : IMapLayer
    {
        void WriteStaticData();
    }
}
