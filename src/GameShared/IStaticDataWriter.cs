/*
 * Writes a T as static data and returns a promise for completion.
 */
namespace GameShared {
    using Turbine.Threading.Deferrable;

    public interface IStaticDataWriter<T>
    {
        IPromise WriteStaticData( T obj );
    }
}
