/*
 * Stream reader contract returning an object for a serialization context.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IObjectReader
	{
		object Read( ISerializationContext context, Stream stream );
	}
}
