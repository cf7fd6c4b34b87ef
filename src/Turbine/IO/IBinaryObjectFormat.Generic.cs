/*
 * Typed object format combined with typed and untyped binary reading and writing.
 */
namespace Turbine.IO
{
	public interface IBinaryObjectFormat<T> : IObjectFormat<T>, IBinaryObjectReader<T>, IBinaryObjectWriter<T>, IBinaryObjectFormat
	{
	}
}
