/*
 * Untyped format: one object that both reads and writes.
 */
namespace Turbine.IO
{
	public interface IObjectFormat : IObjectReader, IObjectWriter
	{
	}
}
