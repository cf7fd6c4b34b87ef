/*
 * Subclasses supply a synchronous Deserialize, and DeserializeDeferred runs it on a scheduler and
 * returns a promise of the result.
 */
using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared
{
    public abstract class DeferredDeserializer<TSupportedType> : IDeserializer<TSupportedType>
    {
        public abstract TSupportedType Deserialize(Stream input);

        public IPromise<TSupportedType> DeserializeDeferred(Stream input, ITaskScheduler scheduler = null)
        {
            // A null scheduler falls back to the thread pool, and the stream is read only when the
            // task runs.
            return Deferred.Start(scheduler ?? ThreadPoolTaskScheduler.Instance, () => Deserialize(input));
        }
    }
}
