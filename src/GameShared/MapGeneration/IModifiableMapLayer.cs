/*
 * A generated layer whose objects are added or removed through deferred calls that return
 * promises.
 */
using GameShared.Map;
using Turbine.Threading.Deferrable;

namespace GameShared.MapGeneration
{
    public interface IModifiableMapLayer : IGeneratedMapLayer
    {
        IPromise DeferredAdd(IMapObject obj);

        IPromise DeferredRemove(IMapObject obj);
    }
}
