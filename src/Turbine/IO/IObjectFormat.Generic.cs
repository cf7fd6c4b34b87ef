/*
 * Typed format: typed reader and writer plus the untyped format.
 */
namespace Turbine.IO
{
	public interface IObjectFormat<T> : IObjectReader<T>, IObjectWriter<T>, IObjectFormat
	{
	}
}
