/*
 * Binary reader contract reading an object from a BinaryReader with a serialization context.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IBinaryObjectReader : IObjectReader
	{
		object Read( ISerializationContext context, BinaryReader reader );
	}
}
