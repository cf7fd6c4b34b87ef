/*
 * Reads a TSupportedType from a stream, either at once or through a promise whose scheduler may be
 * left null.
 */
using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared
{
    public interface IDeserializer<TSupportedType>
    {
        TSupportedType Deserialize( Stream input );

        IPromise<TSupportedType> DeserializeDeferred( Stream input, ITaskScheduler scheduler = null );
    }
}
