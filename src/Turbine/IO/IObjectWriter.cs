/*
 * Stream writer contract writing an object instance with a serialization context.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IObjectWriter
	{
		void Write( ISerializationContext context, Stream stream, object instance );
	}
}
