/*
 * Adapts an object serializer to a typed one by forwarding each value, boxed if T is a value type.
 */
using System.IO;

namespace GameShared.Map
{
    public class WrapperSerializer<T> : ISerializer<T>
    {
        private ISerializer<object> m_serializer;


        public WrapperSerializer(ISerializer<object> innerSerializer)
        {
            m_serializer = innerSerializer;
        }

        public System.IO.Stream Serialize(T obj)
        {
            return m_serializer.Serialize(obj);
        }
    }
}
