/*
 * Typed stream reader whose Read hides the object version with a covariant T result.
 */
using System.IO;

namespace Turbine.IO
{
	public interface IObjectReader<out T> : IObjectReader
	{
		new T Read( ISerializationContext context, Stream stream );
	}
}
