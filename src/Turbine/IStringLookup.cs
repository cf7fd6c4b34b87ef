/*
 * Maps a source string to another string.
 */
namespace Turbine
{
	public interface IStringLookup
	{
		string GetString( string source );
	}
}
