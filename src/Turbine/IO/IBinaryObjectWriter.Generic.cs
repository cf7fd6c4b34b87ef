/*
 * Typed binary writer adding a Write that accepts a T instance; contravariant in T.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IBinaryObjectWriter<in T> : IObjectWriter<T>, IBinaryObjectWriter
	{
		void Write( ISerializationContext context, BinaryWriter writer, T instance );
	}
}
