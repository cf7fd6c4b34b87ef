/*
 * Strategy that takes the generation inputs, an object, its gradient and the pass number and
 * returns that object's position update vector.
 */
using GameShared.Map;

namespace GameShared.MapGeneration
{
    public interface IGradientUpdateMethod
    {
        MapCoord GetPositionUpdateVector(
            DecoGenerationInputs inputs,
            IMapObject forObject,
            MapCoord gradient,
            int passNum
        );
    }
}
