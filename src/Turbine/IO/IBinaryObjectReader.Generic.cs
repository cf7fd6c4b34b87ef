/*
 * Typed binary reader whose Read hides the object-returning Read with a T result.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IBinaryObjectReader<out T> : IObjectReader<T>, IBinaryObjectReader
	{
		new T Read( ISerializationContext context, BinaryReader reader );
	}
}
