/*
 * Binary writer contract writing an object to a BinaryWriter with a serialization context.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IBinaryObjectWriter : IObjectWriter
	{
		void Write( ISerializationContext context, BinaryWriter writer, object instance );
	}
}
