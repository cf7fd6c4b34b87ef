/*
 * Turns a T into a stream holding its serialized form.
 */
using System.IO;

namespace GameShared
{
    public interface ISerializer<T>
    {
        Stream Serialize( T obj );
    }
}
