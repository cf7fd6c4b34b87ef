/*
 * Reads a file's bytes into a caller's buffer at the given offset and count.
 */
namespace Turbine.IO
{
	public interface IFileReader
	{
		void ReadAllBytes( string path, byte[] buffer, int offset, int count );
	}
}
