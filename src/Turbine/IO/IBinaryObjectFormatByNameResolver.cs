/*
 * Looks up a binary object format from a type name string.
 */
namespace Turbine.IO
{
	public interface IBinaryObjectFormatByNameResolver
	{
		IBinaryObjectFormat GetBinaryObjectFormat( string typeName );
	}
}
