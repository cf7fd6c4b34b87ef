/*
 * Typed stream writer adding a Write for T instances; contravariant in T.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IObjectWriter<in T> : IObjectWriter
	{
		void Write( ISerializationContext context, Stream stream, T instance );
	}
}
