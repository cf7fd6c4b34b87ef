/*
 * Untyped format that also reads and writes through binary readers.
 */
namespace Turbine.IO
{
	public interface IBinaryObjectFormat : IObjectFormat, IBinaryObjectReader, IBinaryObjectWriter
	{
	}
}
